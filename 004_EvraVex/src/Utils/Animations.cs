/*
 * Extension methods that animate WPF elements in three styles: opacity fades with a power easing,
 * show/hide effects that pair a fade with a scale from one edge, and slides that grow or shrink
 * Width or Height. Each public overload fills in default durations, easing power or a null
 * callback and forwards, directly or through another overload, to one of three private builders.
 * Each builder queues its work on the application dispatcher, builds a Storyboard aimed at the
 * element, attaches the optional completion callback and begins it. The call itself returns the
 * element at once, so calls can be chained.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace EvraVex.Utils
{
    /// <summary>
    /// Defaults used by the shorter overloads: fades run 0.5 s with easing power 10, show/hide
    /// effects run 0.4 s, and slides run 0.2 s (half of 0.4).
    /// </summary>
    public static class Animations
    {
        #region Constants

        //Animations will run by default for:
        private const double DEFAULT_SHOW_ANIMATION_TIME = .4;

        //Animations will run for a fraction of the time for the show animation:
        private const double DEFAULT_SLIDE_ANIMATION_TIME = (DEFAULT_SHOW_ANIMATION_TIME * 0.5);

        //Will run for:
        private const double DEFAULT_FADE_DURATION = 0.5;

        //The fade animation will default to a power of:
        private const double DEFAULT_POWER = 10;

        #endregion

        #region CrossFade

        //In/Out with added depth:
        public static UIElement FadeIn(this UIElement element, double duration, double power, Action completeCallback = null) => ShowFadeInOut(element, show: true, duration, power, completeCallback);

        /// <summary>
        /// Returns the element as FrameworkElement rather than ShowFadeInOut's UIElement result, so
        /// a fade can be chained into the show, hide and slide methods, which only extend
        /// FrameworkElement.
        /// </summary>
        public static FrameworkElement FadeIn(this FrameworkElement element, double duration, double power, Action completeCallback = null)
        {
            ShowFadeInOut(element, show: true, duration, power, completeCallback);
            return element;
        }

        /// <summary>
        /// Duration-only forms fill the easing power with the default of 10; the callback-only
        /// forms below also fill the duration with the default 0.5 s.
        /// </summary>
        public static UIElement FadeIn(this UIElement element, double duration, Action completeCallback = null) => element.FadeIn(duration, DEFAULT_POWER, completeCallback);
        public static FrameworkElement FadeIn(this FrameworkElement element, double duration, Action completeCallback = null) => element.FadeIn(duration, DEFAULT_POWER, completeCallback);
        public static UIElement FadeIn(this UIElement element, Action completeCallback) => element.FadeIn(DEFAULT_FADE_DURATION, completeCallback);
        public static FrameworkElement FadeIn(this FrameworkElement element, Action completeCallback) => element.FadeIn(DEFAULT_FADE_DURATION, completeCallback);
        /// <summary>
        /// The named argument routes to the callback-only overload; a bare element.FadeIn() here
        /// would bind to this same method and recurse.
        /// </summary>
        public static UIElement FadeIn(this UIElement element) => element.FadeIn(completeCallback: null);
        public static FrameworkElement FadeIn(this FrameworkElement element) => element.FadeIn(completeCallback: null);
        /// <summary>
        /// Fading out mirrors fading in, with From 1 To 0 and an EaseOut curve; its overload set
        /// matches FadeIn's.
        /// </summary>
        public static UIElement FadeOut(this UIElement element, double duration, double power, Action completeCallback = null) => ShowFadeInOut(element, show: false, duration, power, completeCallback);

        public static FrameworkElement FadeOut(this FrameworkElement element, double duration, double power, Action completeCallback = null)
        {
            ShowFadeInOut(element, show: false, duration, power, completeCallback);
            return element;
        }

        /// <summary>
        /// Unlike the matching FadeIn overload, the callback has no default here, so a call with
        /// only a duration needs an explicit null to reach this overload.
        /// </summary>
        public static UIElement FadeOut(this UIElement element, double duration, Action completeCallback) => element.FadeOut(duration, DEFAULT_POWER, completeCallback);
        public static FrameworkElement FadeOut(this FrameworkElement element, double duration, Action completeCallback) => element.FadeOut(duration, DEFAULT_POWER, completeCallback);
        public static UIElement FadeOut(this UIElement element, Action completeCallback) => element.FadeOut(DEFAULT_FADE_DURATION, completeCallback);
        public static FrameworkElement FadeOut(this FrameworkElement element, Action completeCallback) => element.FadeOut(DEFAULT_FADE_DURATION, completeCallback);
        public static UIElement FadeOut(this UIElement element) => element.FadeOut(completeCallback: null);
        public static FrameworkElement FadeOut(this FrameworkElement element) => element.FadeOut(completeCallback: null);

        //Cross-fade with a custom opacity setting:
        private static UIElement ShowFadeInOut(UIElement element, bool show, double duration, double power, Action completeCallback)
        {
            // InvokeAsync queues the work on the UI thread, so the method can be called from any
            // thread, but the animation is built and started only when the dispatcher gets to it;
            // Application.Current must be set.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // EaseIn with power 10 keeps the element almost invisible for most of a fade-in:
                // at half the duration opacity is 0.5^10 ≈ 0.001. The fade-out's EaseOut mirrors
                // this, falling to about 0.001 by the half-way point.
                TimeSpan timeSpan = TimeSpan.FromSeconds(duration);

                //Create our story to run our animations:
                Storyboard storyboard = new Storyboard();

                //Set the current opacity of our element:
                element.Opacity = show ? 0 : 100;

                // -- Setup our Storyboard with our from, to and duration properties:
                //
                // EaseOut on our fade will result in a reversing motion for a floting/floating effect.

                DoubleAnimation doubleAnimation = show ? new DoubleAnimation()
                {
                    From = 0,
                    To = 1,
                    Duration = timeSpan,
                    EasingFunction = new PowerEase() { EasingMode = EasingMode.EaseIn, Power = power }
                }
                : new DoubleAnimation()
                {
                    From = 1,
                    To = 0,
                    Duration = timeSpan,
                    EasingFunction = new PowerEase() { EasingMode = EasingMode.EaseOut, Power = power }
                };

                // -- Set the property path of our Storyboard:
                // Opacity information can be found on:
                //http://msdn.microsoft.com/en-us/library/system.windows.uielement.opacity%28v=vs.110%29.aspx

                Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("Opacity"));

                //Set the target to our element:
                Storyboard.SetTarget(doubleAnimation, element);

                //Add the animation to our storyboard and begin:
                storyboard.Children.Add(doubleAnimation);

                //When our transition completes, run our on complete event (if one was passed):
                if (completeCallback != null)
                {
                    // Completed is subscribed only when a callback was given; it fires on the UI
                    // thread once the opacity animation has finished, and the discarded sender and
                    // arguments are not passed on.
                    storyboard.Completed += (object _, EventArgs _) => completeCallback();
                }

                //Begin our animation:
                storyboard.Begin();
            });
            // Returned straight away, usually before the queued lambda has set the starting
            // opacity or begun the storyboard.
            return element;

        }

        #endregion

        #region ShowHide

        //-- Show From/To --:
        public static FrameworkElement ShowFromLeft(this FrameworkElement element, double duration, Action completeCallback = null) => ShowHide(element, Animations.DIRECTION.LEFT, show: true, duration, completeCallback);
        /// <summary>
        /// Without an explicit duration each show/hide effect runs for 0.4 s; the parameterless
        /// form passes a null callback by name for the same overload reason as FadeIn().
        /// </summary>
        public static FrameworkElement ShowFromLeft(this FrameworkElement element, Action completeCallback) => element.ShowFromLeft(DEFAULT_SHOW_ANIMATION_TIME, completeCallback);
        public static FrameworkElement ShowFromLeft(this FrameworkElement element) => element.ShowFromLeft(completeCallback: null);

        /// <summary>
        /// Hide variants pass show: false, so the fade and the scale then run together with no
        /// delay.
        /// </summary>
        public static FrameworkElement HideToLeft(this FrameworkElement element, double duration, Action completeCallback = null) => ShowHide(element, Animations.DIRECTION.LEFT, show: false, duration, completeCallback);
        public static FrameworkElement HideToLeft(this FrameworkElement element, Action completeCallback) => element.HideToLeft(DEFAULT_SHOW_ANIMATION_TIME, completeCallback);
        public static FrameworkElement HideToLeft(this FrameworkElement element) => element.HideToLeft(completeCallback: null);

        /// <summary>
        /// TOP and BOTTOM scale vertically and LEFT and RIGHT scale horizontally; ShowHide picks
        /// the edge each one grows from.
        /// </summary>
        public static FrameworkElement ShowFromTop(this FrameworkElement element, double duration, Action completeCallback = null) => ShowHide(element, Animations.DIRECTION.TOP, show: true, duration, completeCallback);
        public static FrameworkElement ShowFromTop(this FrameworkElement element, Action completeCallback) => element.ShowFromTop(DEFAULT_SHOW_ANIMATION_TIME, completeCallback);
        public static FrameworkElement ShowFromTop(this FrameworkElement element) => element.ShowFromTop(completeCallback: null);

        public static FrameworkElement HideToTop(this FrameworkElement element, double duration, Action completeCallback = null) => ShowHide(element, Animations.DIRECTION.TOP, show: false, duration, completeCallback);
        public static FrameworkElement HideToTop(this FrameworkElement element, Action completeCallback) => element.HideToTop(DEFAULT_SHOW_ANIMATION_TIME, completeCallback);
        public static FrameworkElement HideToTop(this FrameworkElement element) => element.HideToTop(completeCallback: null);

        public static FrameworkElement ShowFromRight(this FrameworkElement element, double duration, Action completeCallback = null) => ShowHide(element, Animations.DIRECTION.RIGHT, show: true, duration, completeCallback);
        public static FrameworkElement ShowFromRight(this FrameworkElement element, Action completeCallback) => element.ShowFromRight(DEFAULT_SHOW_ANIMATION_TIME, completeCallback);
        public static FrameworkElement ShowFromRight(this FrameworkElement element) => element.ShowFromRight(completeCallback: null);

        public static FrameworkElement HideToRight(this FrameworkElement element, double duration, Action completeCallback = null) => ShowHide(element, Animations.DIRECTION.RIGHT, show: false, duration, completeCallback);
        public static FrameworkElement HideToRight(this FrameworkElement element, Action completeCallback) => element.HideToRight(DEFAULT_SHOW_ANIMATION_TIME, completeCallback);
        public static FrameworkElement HideToRight(this FrameworkElement element) => element.HideToRight(completeCallback: null);

        public static FrameworkElement ShowFromBottom(this FrameworkElement element, double duration, Action completeCallback = null) => ShowHide(element, Animations.DIRECTION.BOTTOM, show: true, duration, completeCallback);
        public static FrameworkElement ShowFromBottom(this FrameworkElement element, Action completeCallback) => element.ShowFromBottom(DEFAULT_SHOW_ANIMATION_TIME, completeCallback);
        public static FrameworkElement ShowFromBottom(this FrameworkElement element) => element.ShowFromBottom(completeCallback: null);

        public static FrameworkElement HideToBottom(this FrameworkElement element, double duration, Action completeCallback = null) => ShowHide(element, Animations.DIRECTION.BOTTOM, show: false, duration, completeCallback);
        public static FrameworkElement HideToBottom(this FrameworkElement element, Action completeCallback) => element.HideToBottom(DEFAULT_SHOW_ANIMATION_TIME, completeCallback);
        public static FrameworkElement HideToBottom(this FrameworkElement element) => element.HideToBottom(completeCallback: null);

        /// <summary>
        /// Plays two animations on one storyboard: opacity between 0 and 1, and ScaleX or ScaleY
        /// between 0 and 1 on a new ScaleTransform, so the element unfolds from, or folds into, the
        /// chosen edge.
        /// </summary>
        private static FrameworkElement ShowHide(FrameworkElement element, Animations.DIRECTION direction, bool show, double duration, Action completeCallback)
        {
            // Queued on the dispatcher like the fades; the element's ActualWidth and ActualHeight
            // are read when this lambda runs.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                TimeSpan timeSpan = TimeSpan.FromSeconds(duration);
                // Half the duration is the delay before a show fades in. With the 0.4 s default
                // the scale runs from 0 to 0.4 s while opacity goes 0→1 from 0.2 s to 0.6 s, and
                // the Opacity of 0 set below keeps the element transparent during that delay.
                // Hiding has no delay, so both parts end at the duration.
                TimeSpan timeSpanFaster = TimeSpan.FromSeconds(duration * 0.5);

                //Create our story to run our animations:
                Storyboard storyboard = new Storyboard();

                //Set our opacity to be hidden to start (we will animate it):
                element.Opacity = 0;

                // -- Setup our Storyboard with our from, to and duration properties:
                DoubleAnimation doubleAnimation = show ? new DoubleAnimation()
                {
                    From = 0,
                    To = 1,
                    Duration = timeSpan,
                    BeginTime = timeSpanFaster
                }
                : new DoubleAnimation()
                {
                    From = 1,
                    To = 0,
                    Duration = timeSpan,
                };

                // -- Set the property path of our Storyboard:
                // Opacity information can be found on:
                //http://msdn.microsoft.com/en-us/library/system.windows.uielement.opacity%28v=vs.110%29.aspx

                Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("Opacity"));

                //Set the target to our element:
                Storyboard.SetTarget(doubleAnimation, element);

                //Add the animation to our storyboard and begin:
                storyboard.Children.Add(doubleAnimation);

                //Our second animation will be our slide animation:
                DoubleAnimation doubleAnimation2 = show ? new DoubleAnimation()
                {
                    From = 0,
                    To = 1,
                    AutoReverse = false,
                    Duration = timeSpan,
                    AccelerationRatio = .8,
                    DecelerationRatio = .2,
                }
                : new DoubleAnimation()
                {
                    From = 1,
                    To = 0,
                    AutoReverse = false,
                    Duration = timeSpan,
                };
                // LEFT and RIGHT animate ScaleX, TOP and BOTTOM animate ScaleY. The path goes
                // through RenderTransform, so it resolves against the ScaleTransform assigned
                // next, before Begin runs; that transform replaces any RenderTransform the element
                // had. The transform's centre fixes one edge: BOTTOM uses (0, ActualHeight), TOP
                // and LEFT use (0, 0), and RIGHT falls to the default arm with (ActualWidth, 0).
                // When showing, AccelerationRatio 0.8 and DecelerationRatio 0.2 make the scale
                // speed up for 80% of the time and slow down for the last 20%.
                Storyboard.SetTargetProperty(doubleAnimation2, direction is Animations.DIRECTION.LEFT or Animations.DIRECTION.RIGHT ? new PropertyPath("RenderTransform.ScaleX") : new PropertyPath("RenderTransform.ScaleY"));

                //Determine the scale origin of our slide:
                element.RenderTransform = direction switch
                {
                    Animations.DIRECTION.BOTTOM => new ScaleTransform(1, 1, 0, element.ActualHeight),
                    Animations.DIRECTION.TOP or Animations.DIRECTION.LEFT => new ScaleTransform(1, 1, 0, 0),
                    _ => new ScaleTransform(1, 1, element.ActualWidth, 0),
                };

                //Set the target to our element:
                Storyboard.SetTarget(doubleAnimation2, element);

                //Add the animation to our storyboard and begin:
                storyboard.Children.Add(doubleAnimation2);

                //When our transition completes, run our on complete event (if one was passed):
                if (completeCallback != null)
                {
                    // The storyboard completes when its longest child ends, so a show calls back
                    // after 1.5 × the duration (0.6 s by default) and a hide calls back after the
                    // duration.
                    storyboard.Completed += (object _, EventArgs _) => completeCallback();
                }

                //Begin our animation:
                storyboard.Begin();
            });
            // Returned before the queued effect has started.
            return element;
        }

        #endregion

        #region SlideFromTo

        /// <summary>
        /// Slides with an explicit duration; the From variants grow the size from 0 and the To
        /// variants shrink it to 0.
        /// </summary>
        public static FrameworkElement SlideFromLeft(this FrameworkElement element, double duration, Action completeCallback = null) => ShowSlideInOut(element, Animations.DIRECTION.LEFT, show: true, duration, completeCallback);
        public static FrameworkElement SlideFromTop(this FrameworkElement element, double duration, Action completeCallback = null) => ShowSlideInOut(element, Animations.DIRECTION.TOP, show: true, duration, completeCallback);
        public static FrameworkElement SlideFromRight(this FrameworkElement element, double duration, Action completeCallback = null) => ShowSlideInOut(element, Animations.DIRECTION.RIGHT, show: true, duration, completeCallback);
        public static FrameworkElement SlideFromBottom(this FrameworkElement element, double duration, Action completeCallback = null) => ShowSlideInOut(element, Animations.DIRECTION.BOTTOM, show: true, duration, completeCallback);

        public static FrameworkElement SlideToLeft(this FrameworkElement element, double duration, Action completeCallback = null) => ShowSlideInOut(element, Animations.DIRECTION.LEFT, show: false, duration, completeCallback);
        public static FrameworkElement SlideToTop(this FrameworkElement element, double duration, Action completeCallback = null) => ShowSlideInOut(element, Animations.DIRECTION.TOP, show: false, duration, completeCallback);
        public static FrameworkElement SlideToRight(this FrameworkElement element, double duration, Action completeCallback = null) => ShowSlideInOut(element, Animations.DIRECTION.RIGHT, show: false, duration, completeCallback);
        public static FrameworkElement SlideToBottom(this FrameworkElement element, double duration, Action completeCallback = null) => ShowSlideInOut(element, Animations.DIRECTION.BOTTOM, show: false, duration, completeCallback);

        /// <summary>
        /// Without a duration, slides run 0.2 s; a call with no arguments, such as SlideFromLeft(),
        /// resolves to this overload because the duration forms need a double.
        /// </summary>
        public static FrameworkElement SlideFromLeft(this FrameworkElement element, Action completeCallback = null) => ShowSlideInOut(element, Animations.DIRECTION.LEFT, show: true, DEFAULT_SLIDE_ANIMATION_TIME, completeCallback);
        public static FrameworkElement SlideFromTop(this FrameworkElement element, Action completeCallback = null) => ShowSlideInOut(element, Animations.DIRECTION.TOP, show: true, DEFAULT_SLIDE_ANIMATION_TIME, completeCallback);
        public static FrameworkElement SlideFromRight(this FrameworkElement element, Action completeCallback = null) => ShowSlideInOut(element, Animations.DIRECTION.RIGHT, show: true, DEFAULT_SLIDE_ANIMATION_TIME, completeCallback);
        public static FrameworkElement SlideFromBottom(this FrameworkElement element, Action completeCallback = null) => ShowSlideInOut(element, Animations.DIRECTION.BOTTOM, show: true, DEFAULT_SLIDE_ANIMATION_TIME, completeCallback);

        public static FrameworkElement SlideToLeft(this FrameworkElement element, Action completeCallback = null) => ShowSlideInOut(element, Animations.DIRECTION.LEFT, show: false, DEFAULT_SLIDE_ANIMATION_TIME, completeCallback);
        public static FrameworkElement SlideToTop(this FrameworkElement element, Action completeCallback = null) => ShowSlideInOut(element, Animations.DIRECTION.TOP, show: false, DEFAULT_SLIDE_ANIMATION_TIME, completeCallback);
        public static FrameworkElement SlideToRight(this FrameworkElement element, Action completeCallback = null) => ShowSlideInOut(element, Animations.DIRECTION.RIGHT, show: false, DEFAULT_SLIDE_ANIMATION_TIME, completeCallback);
        public static FrameworkElement SlideToBottom(this FrameworkElement element, Action completeCallback = null) => ShowSlideInOut(element, Animations.DIRECTION.BOTTOM, show: false, DEFAULT_SLIDE_ANIMATION_TIME, completeCallback);

        /// <summary>
        /// Animates Width for LEFT and RIGHT, or Height for TOP and BOTTOM, between 0 and the
        /// element's base size, with no easing; direction only picks the axis, so LEFT and RIGHT
        /// behave identically, as do TOP and BOTTOM.
        /// </summary>
        private static FrameworkElement ShowSlideInOut(FrameworkElement element, Animations.DIRECTION direction, bool show, double duration, Action completeCallback)
        {
            // Queued on the dispatcher; the base size is read when this lambda runs, not when the
            // method is called.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                TimeSpan timeSpan = TimeSpan.FromSeconds(duration);

                //Create our story to run our animations:
                Storyboard storyboard = new Storyboard();

                // GetAnimationBaseValue returns the size without any running or held animation, so
                // after a slide-out has left Width held at 0, a later slide-in still targets the
                // set size; for example, Width 200 animates 0→200. An unset Width or Height reads
                // as NaN, so the element needs an explicit size on the animated axis.
                double value = direction is Animations.DIRECTION.LEFT or Animations.DIRECTION.RIGHT ? (double)element.GetAnimationBaseValue(FrameworkElement.WidthProperty) : (double)element.GetAnimationBaseValue(FrameworkElement.HeightProperty);
                var propPath = direction is Animations.DIRECTION.LEFT or Animations.DIRECTION.RIGHT ? "Width" : "Height";

                // -- Setup our Storyboard with our from, to and duration properties:
                DoubleAnimation doubleAnimation = show ? new DoubleAnimation()
                {
                    From = 0,
                    To = value,
                    Duration = timeSpan,
                }
                : new DoubleAnimation()
                {
                    From = value,
                    To = 0,
                    Duration = timeSpan,
                };

                // -- Set the property path of our Storyboard:
                Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(propPath));

                //Set the target to our element:
                Storyboard.SetTarget(doubleAnimation, element);

                //Add the animation to our storyboard and begin:
                storyboard.Children.Add(doubleAnimation);

                //When our transition completes, run our on complete event (if one was passed):
                if (completeCallback != null)
                {
                    // Fires once the single size animation ends, after the full duration.
                    storyboard.Completed += (object _, EventArgs _) => completeCallback();
                }

                //Begin our animation:
                storyboard.Begin();
            });
            // Returned before the queued slide has started.
            return element;
        }

        #endregion

        /// <summary>
        /// Private, so only the builders above use it; it selects the animated axis and, for
        /// show/hide, the edge the scale grows from.
        /// </summary>
        private enum DIRECTION
        {
            TOP,
            BOTTOM,
            LEFT,
            RIGHT
        }
    }
}
