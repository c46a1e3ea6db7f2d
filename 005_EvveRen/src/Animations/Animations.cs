using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace EvveRen.Animations
{
    /// <summary>
    /// Extension methods that run opacity, scale and size storyboards on WPF elements. Every public
    /// overload funnels into one of three private builders, and each returns its element at once so
    /// calls can be chained.
    /// </summary>
    public static class Animations
    {
        /// <summary>
        /// Default durations are in seconds and are fed to TimeSpan.FromSeconds.
        /// DEFAULT_FADE_DURATION 0.5 gives a 500 ms fade.
        /// </summary>
        private const double DEFAULT_FADE_DURATION = 0.5;
        /// <summary>
        /// Exponent of the PowerEase used by the fades. With 10, nearly all of the opacity change
        /// is packed into one end of the timeline.
        /// </summary>
        private const double DEFAULT_POWER = 10;
        private const double DEFAULT_SHOW_ANIMATION_TIME = 0.4;
        /// <summary>
        /// Besides being the default slide length, this value is also used as the DecelerationRatio
        /// of the show scale animation. Keep it at or below 0.2 while the AccelerationRatio stays
        /// 0.8, because WPF rejects ratios that add up to more than 1.
        /// </summary>
        private const double DEFAULT_SLIDE_ANIMATION_TIME = 0.2;

        #region Fade In/Out animation

        /// <summary>
        /// Fade-in animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="duration">Duration of animation</param>
        /// <param name="power">Easing power</param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static UIElement FadeIn(this UIElement element, double duration, double power, Action completeCallback = null)
        {
            return ShowFadeInOut(element, true, duration, power, completeCallback);
        }

        /// <summary>
        /// Fade-in animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="duration">Duration of animation</param>
        /// <param name="power">Easing power</param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement FadeIn(this FrameworkElement element, double duration, double power, Action completeCallback = null)
        {
            // The FrameworkElement overloads exist so a FrameworkElement receiver keeps its static
            // type through a chain instead of being widened to UIElement.
            ShowFadeInOut(element, true, duration, power, completeCallback);
            return element;
        }

        /// <summary>
        /// Fade-in animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="duration">Duration of animation</param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static UIElement FadeIn(this UIElement element, double duration, Action completeCallback = null)
        {
            // Fills in DEFAULT_POWER, so FadeIn(e, 0.3) means a 0.3 s fade with power 10.
            return FadeIn(element, duration, DEFAULT_POWER, completeCallback);
        }

        /// <summary>
        /// Fade-in animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="duration">Duration of animation</param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement FadeIn(this FrameworkElement element, double duration, Action completeCallback = null)
        {
            return FadeIn(element, duration, DEFAULT_POWER, completeCallback);
        }

        /// <summary>
        /// Fade-in animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static UIElement FadeIn(this UIElement element, Action completeCallback)
        {
            // Callback-only form. It uses DEFAULT_FADE_DURATION and, through the overload above,
            // DEFAULT_POWER.
            return FadeIn(element, DEFAULT_FADE_DURATION, completeCallback);
        }

        /// <summary>
        /// Fade-in animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement FadeIn(this FrameworkElement element, Action completeCallback)
        {
            return FadeIn(element, DEFAULT_FADE_DURATION, completeCallback);
        }

        /// <summary>
        /// Fade-in animation
        /// </summary>
        /// <param name="element"></param>
        public static UIElement FadeIn(this UIElement element)
        {
            // Passing null means no Completed handler is attached.
            return FadeIn(element, null);
        }

        /// <summary>
        /// Fade-in animation
        /// </summary>
        /// <param name="element"></param>
        public static FrameworkElement FadeIn(this FrameworkElement element)
        {
            return FadeIn(element, null);
        }

        /// <summary>
        /// Fade-out animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="duration">Duration of animation</param>
        /// <param name="power">Easing power</param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static UIElement FadeOut(this UIElement element, double duration, double power, Action completeCallback = null)
        {
            return ShowFadeInOut(element, false, duration, power, completeCallback);
        }

        /// <summary>
        /// Fade-out animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="duration">Duration of animation</param>
        /// <param name="power">Easing power</param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement FadeOut(this FrameworkElement element, double duration, double power, Action completeCallback = null)
        {
            ShowFadeInOut(element, false, duration, power, completeCallback);
            return element;
        }

        /// <summary>
        /// Fade-out animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="duration">Duration of animation</param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static UIElement FadeOut(this UIElement element, double duration, Action completeCallback)
        {
            // Unlike the matching FadeIn overload, this callback parameter has no default, so
            // FadeOut(e, 0.3) binds to the three-argument overload instead, which does default the
            // callback.
            return FadeOut(element, duration, DEFAULT_POWER, completeCallback);
        }

        /// <summary>
        /// Fade-out animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="duration">Duration of animation</param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement FadeOut(this FrameworkElement element, double duration, Action completeCallback)
        {
            return FadeOut(element, duration, DEFAULT_POWER, completeCallback);
        }

        /// <summary>
        /// Fade-out animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static UIElement FadeOut(this UIElement element, Action completeCallback)
        {
            return FadeOut(element, DEFAULT_FADE_DURATION, completeCallback);
        }

        /// <summary>
        /// Fade-out animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement FadeOut(this FrameworkElement element, Action completeCallback)
        {
            return FadeOut(element, DEFAULT_FADE_DURATION, completeCallback);
        }

        /// <summary>
        /// Fade-out animation
        /// </summary>
        /// <param name="element"></param>
        public static UIElement FadeOut(this UIElement element)
        {
            return FadeOut(element, null);
        }

        /// <summary>
        /// Fade-out animation
        /// </summary>
        /// <param name="element"></param>
        public static FrameworkElement FadeOut(this FrameworkElement element)
        {
            return FadeOut(element, null);
        }

        /// <summary>
        /// Fade-in and Fade-out animation method
        /// </summary>
        /// <param name="element"></param>
        /// <param name="show">Fade-in or out animation condition</param>
        /// <param name="duration">Duration of animation</param>
        /// <param name="power">Easing power</param>
        /// <param name="completeCallback">Animation complete callback</param>
        private static UIElement ShowFadeInOut(UIElement element, bool show, double duration, double power, Action completeCallback)
        {
            // All storyboard work is queued onto the application's UI dispatcher. The caller may
            // therefore be on any thread, but Application.Current must exist. The method returns
            // before the animation starts, so the element's state is unchanged on return.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                var seconds = TimeSpan.FromSeconds(duration);
                // FillBehavior.Stop releases the animated Opacity when the storyboard ends, and
                // the property then reads its local value again. That local value is set to the
                // end value of the fade in the Completed handler below.
                var sb = new Storyboard { FillBehavior = FillBehavior.Stop };
                // The local opacity is set before Begin so the element shows the starting value if
                // the dispatcher renders before the first animation tick.
                element.Opacity = (show ? 0 : 100);

                // Fade-out eases out and fade-in eases in. Both run between 0 and 1 over the full
                // duration.
                var animation = !show ? new DoubleAnimation
                {
                    From = 1, To = 0.0, Duration = seconds, EasingFunction = new PowerEase { EasingMode = EasingMode.EaseOut, Power = power },
                } : new DoubleAnimation
                {
                    From = 0.0, To = 1, Duration = seconds, EasingFunction = new PowerEase { EasingMode = EasingMode.EaseIn, Power = power },
                };

                // The property is named by string and resolved against the target at Begin, so a
                // typo only fails at run time.
                Storyboard.SetTargetProperty(animation, new PropertyPath("Opacity"));
                Storyboard.SetTarget(animation, element);

                sb.Children.Add(animation);

                sb.Completed += (sender, args) => { element.Opacity = show ? 1.0 : 0.0; };

                // Only a non-null callback is subscribed. Completed fires once per Begin, after
                // the single child finishes.
                if (completeCallback is object)
                {
                    sb.Completed += (sender, args) => { completeCallback(); };
                }

                sb.Begin();
            });
            return element;
        }

        #endregion

        #region Show/Hide animation

        /// <summary>
        /// Chooses which edge a show, hide or slide is anchored to. Top and bottom act on the
        /// vertical axis, and left and right on the horizontal one.
        /// </summary>
        private enum DIRECTION
        {
            TOP, BOTTOM, LEFT, RIGHT
        }

        /// <summary>
        /// Show animation from left
        /// </summary>
        /// <param name="element"></param>
        /// <param name="duration">Animation duration</param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement ShowFromLeft(this FrameworkElement element, double duration, Action completeCallback = null)
        {
            // Scales the element in horizontally from its left edge over the given duration while
            // it fades in, as implemented in ShowHide.
            return ShowHide(element, DIRECTION.LEFT, true, duration, completeCallback);
        }

        /// <summary>
        /// Show animation from left
        /// </summary>
        /// <param name="element"></param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement ShowFromLeft(this FrameworkElement element, Action completeCallback)
        {
            // Uses DEFAULT_SHOW_ANIMATION_TIME, so the scale lasts 0.4 s and the delayed fade ends
            // at 0.6 s.
            return ShowFromLeft(element, DEFAULT_SHOW_ANIMATION_TIME, completeCallback);
        }

        /// <summary>
        /// Show animation from left
        /// </summary>
        /// <param name="element"></param>
        public static FrameworkElement ShowFromLeft(this FrameworkElement element)
        {
            return ShowFromLeft(element, null);
        }

        /// <summary>
        /// Hide animation to left
        /// </summary>
        /// <param name="element"></param>
        /// <param name="duration">Animation duration</param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement HideToLeft(this FrameworkElement element, double duration, Action completeCallback = null)
        {
            // The hide variant starts the fade and the shrink together, with no delay.
            return ShowHide(element, DIRECTION.LEFT, false, duration, completeCallback);
        }

        /// <summary>
        /// Hide animation to left
        /// </summary>
        /// <param name="element"></param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement HideToLeft(this FrameworkElement element, Action completeCallback)
        {
            return HideToLeft(element, DEFAULT_SHOW_ANIMATION_TIME, completeCallback);
        }

        /// <summary>
        /// Hide animation to left
        /// </summary>
        /// <param name="element"></param>
        public static FrameworkElement HideToLeft(this FrameworkElement element)
        {
            return HideToLeft(element, null);
        }

        /// <summary>
        /// Show animation from top
        /// </summary>
        /// <param name="element"></param>
        /// <param name="duration">Animation duration</param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement ShowFromTop(this FrameworkElement element, double duration, Action completeCallback = null)
        {
            return ShowHide(element, DIRECTION.TOP, true, duration, completeCallback);
        }

        /// <summary>
        /// Show animation from top
        /// </summary>
        /// <param name="element"></param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement ShowFromTop(this FrameworkElement element, Action completeCallback)
        {
            return ShowFromTop(element, DEFAULT_SHOW_ANIMATION_TIME, completeCallback);
        }

        /// <summary>
        /// Show animation from top
        /// </summary>
        /// <param name="element"></param>
        public static FrameworkElement ShowFromTop(this FrameworkElement element)
        {
            return ShowFromTop(element, null);
        }

        /// <summary>
        /// Hide animation to top
        /// </summary>
        /// <param name="element"></param>
        /// <param name="duration">Animation duration</param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement HideToTop(this FrameworkElement element, double duration, Action completeCallback = null)
        {
            return ShowHide(element, DIRECTION.TOP, false, duration, completeCallback);
        }

        /// <summary>
        /// Hide animation to top
        /// </summary>
        /// <param name="element"></param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement HideToTop(this FrameworkElement element, Action completeCallback)
        {
            return HideToTop(element, DEFAULT_SHOW_ANIMATION_TIME, completeCallback);
        }

        /// <summary>
        /// Hide animation to top
        /// </summary>
        /// <param name="element"></param>
        public static FrameworkElement HideToTop(this FrameworkElement element)
        {
            return HideToTop(element, null);
        }

        /// <summary>
        /// Show animation from right
        /// </summary>
        /// <param name="element"></param>
        /// <param name="duration">Animation duration</param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement ShowFromRight(this FrameworkElement element, double duration, Action completeCallback = null)
        {
            return ShowHide(element, DIRECTION.RIGHT, true, duration, completeCallback);
        }

        /// <summary>
        /// Show animation from right
        /// </summary>
        /// <param name="element"></param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement ShowFromRight(this FrameworkElement element, Action completeCallback)
        {
            return ShowFromRight(element, DEFAULT_SHOW_ANIMATION_TIME, completeCallback);
        }

        /// <summary>
        /// Show animation from right
        /// </summary>
        /// <param name="element"></param>
        public static FrameworkElement ShowFromRight(this FrameworkElement element)
        {
            return ShowFromRight(element, null);
        }

        /// <summary>
        /// Hide animation to right
        /// </summary>
        /// <param name="element"></param>
        /// <param name="duration">Animation duration</param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement HideToRight(this FrameworkElement element, double duration, Action completeCallback = null)
        {
            return ShowHide(element, DIRECTION.RIGHT, false, duration, completeCallback);
        }

        /// <summary>
        /// Hide animation to right
        /// </summary>
        /// <param name="element"></param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement HideToRight(this FrameworkElement element, Action completeCallback)
        {
            return HideToRight(element, DEFAULT_SHOW_ANIMATION_TIME, completeCallback);
        }

        /// <summary>
        /// Hide animation to right
        /// </summary>
        /// <param name="element"></param>
        public static FrameworkElement HideToRight(this FrameworkElement element)
        {
            return HideToRight(element, null);
        }

        /// <summary>
        /// Show animation from bottom
        /// </summary>
        /// <param name="element"></param>
        /// <param name="duration">Animation duration</param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement ShowFromBottom(this FrameworkElement element, double duration, Action completeCallback = null)
        {
            return ShowHide(element, DIRECTION.BOTTOM, true, duration, completeCallback);
        }

        /// <summary>
        /// Show animation from bottom
        /// </summary>
        /// <param name="element"></param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement ShowFromBottom(this FrameworkElement element, Action completeCallback)
        {
            return ShowFromBottom(element, DEFAULT_SHOW_ANIMATION_TIME, completeCallback);
        }

        /// <summary>
        /// Show animation from bottom
        /// </summary>
        /// <param name="element"></param>
        public static FrameworkElement ShowFromBottom(this FrameworkElement element)
        {
            return ShowFromBottom(element, null);
        }

        /// <summary>
        /// Hide animation to bottom
        /// </summary>
        /// <param name="element"></param>
        /// <param name="duration">Animation duration</param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement HideToBottom(this FrameworkElement element, double duration, Action completeCallback = null)
        {
            return ShowHide(element, DIRECTION.BOTTOM, false, duration, completeCallback);
        }

        /// <summary>
        /// Hide animation to bottom
        /// </summary>
        /// <param name="element"></param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement HideToBottom(this FrameworkElement element, Action completeCallback)
        {
            return HideToBottom(element, DEFAULT_SHOW_ANIMATION_TIME, completeCallback);
        }

        /// <summary>
        /// Hide animation to bottom
        /// </summary>
        /// <param name="element"></param>
        public static FrameworkElement HideToBottom(this FrameworkElement element)
        {
            return HideToBottom(element, null);
        }

        /// <summary>
        /// Show and Hide animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="direction">Animation direction</param>
        /// <param name="show">Show/Hide animation condition</param>
        /// <param name="duration">Animation duration</param>
        /// <param name="completeCallback">Animation complete callback</param>
        private static FrameworkElement ShowHide(FrameworkElement element, DIRECTION direction, bool show, double duration, Action completeCallback)
        {
            // Queued to the UI dispatcher like the fades, so ActualWidth and ActualHeight are read
            // when the work runs, not when the method is called. For an element that has not been
            // laid out yet they are 0.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                var seconds = TimeSpan.FromSeconds(duration);
                // Half the duration. It delays only the fade-in of a show. With duration 0.4 the
                // opacity runs from 0.2 s to 0.6 s, so Completed fires after 1.5 × duration in
                // total.
                var delay = TimeSpan.FromSeconds(duration / 2);

                var sb = new Storyboard { FillBehavior = FillBehavior.Stop };
                // Opacity is set to 0 in both directions. For a show this hides the element until
                // the delayed fade begins.
                element.Opacity = 0.0;
                var da1 = !show ?
                    new DoubleAnimation { From = 1, To = 0, Duration = seconds } :
                    new DoubleAnimation { From = 0, To = 1, Duration = seconds, BeginTime = delay };

                Storyboard.SetTargetProperty(da1, new PropertyPath("Opacity"));
                Storyboard.SetTarget(da1, element);

                sb.Children.Add(da1);

                // Show accelerates over the first 80% and decelerates over the last 20% of the
                // scale. Hide scales linearly.
                var da2 = show
                    ? new DoubleAnimation { From = 0, To = 1.0, AutoReverse = false, Duration = seconds, AccelerationRatio = 0.8, DecelerationRatio = DEFAULT_SLIDE_ANIMATION_TIME }
                    : new DoubleAnimation { From = 1.0, To = 0, AutoReverse = false, Duration = seconds };

                // The paths go through RenderTransform, so they only resolve because the
                // ScaleTransform below is assigned before Begin.
                var propPath = (direction == DIRECTION.TOP || direction == DIRECTION.BOTTOM) ? new PropertyPath("RenderTransform.ScaleY") : new PropertyPath("RenderTransform.ScaleX");

                // The scale centre pins the named edge. Bottom uses (0, ActualHeight) and right
                // uses (ActualWidth, 0), while top and left share the origin. The element then
                // grows out of, or collapses into, that edge.
                var transform = direction == DIRECTION.BOTTOM ? new ScaleTransform(1.0, 1.0, 0, element.ActualHeight) :
                    (direction == DIRECTION.TOP || direction == DIRECTION.LEFT ? new ScaleTransform(1.0, 1.0, 0, 0) : new ScaleTransform(1.0, 1.0, element.ActualWidth, 0));

                // This replaces whatever RenderTransform the element had, and it is not restored
                // afterwards.
                element.RenderTransform = transform;

                Storyboard.SetTargetProperty(da2, propPath);
                Storyboard.SetTarget(da2, element);

                sb.Children.Add(da2);
                sb.Completed += (sender, args) => { element.Opacity = show ? 1.0 : 0.0; };
                // Completed waits for both children, so with a show it comes at the end of the
                // delayed fade, not at the end of the scale.
                if (completeCallback is object)
                {
                    sb.Completed += (sender, args) => { completeCallback(); };
                }
                sb.Begin();

            });
            return element;
        }

        #endregion

        #region Slide animation

        /// <summary>
        /// Slide from left animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="duration">Animation duration</param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement SlideFromLeft(this FrameworkElement element, double duration, Action completeCallback = null)
        {
            // Animates Width from 0 up to the current ActualWidth. Left and right differ only in
            // name here, as ShowSlideInOut uses the direction just to pick the axis.
            return ShowSlideInOut(element, DIRECTION.LEFT, true, duration, completeCallback);
        }

        /// <summary>
        /// Slide from top animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="duration">Animation duration</param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement SlideFromTop(this FrameworkElement element, double duration, Action completeCallback = null)
        {
            return ShowSlideInOut(element, DIRECTION.TOP, true, duration, completeCallback);
        }

        /// <summary>
        /// Slide from right animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="duration">Animation duration</param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement SlideFromRight(this FrameworkElement element, double duration, Action completeCallback = null)
        {
            return ShowSlideInOut(element, DIRECTION.RIGHT, true, duration, completeCallback);
        }

        /// <summary>
        /// Slide from bottom animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="duration">Animation duration</param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement SlideFromBottom(this FrameworkElement element, double duration, Action completeCallback = null)
        {
            return ShowSlideInOut(element, DIRECTION.BOTTOM, true, duration, completeCallback);
        }

        /// <summary>
        /// Slide to left animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="duration">Animation duration</param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement SlideToLeft(this FrameworkElement element, double duration, Action completeCallback = null)
        {
            return ShowSlideInOut(element, DIRECTION.LEFT, false, duration, completeCallback);
        }

        /// <summary>
        /// Slide to top animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="duration">Animation duration</param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement SlideToTop(this FrameworkElement element, double duration, Action completeCallback = null)
        {
            return ShowSlideInOut(element, DIRECTION.TOP, false, duration, completeCallback);
        }

        /// <summary>
        /// Slide to right animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="duration">Animation duration</param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement SlideToRight(this FrameworkElement element, double duration, Action completeCallback = null)
        {
            return ShowSlideInOut(element, DIRECTION.RIGHT, false, duration, completeCallback);
        }

        /// <summary>
        /// Slide to bottom animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="duration">Animation duration</param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement SlideToBottom(this FrameworkElement element, double duration, Action completeCallback = null)
        {
            return ShowSlideInOut(element, DIRECTION.BOTTOM, false, duration, completeCallback);
        }


        /// <summary>
        /// Slide from left animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement SlideFromLeft(this FrameworkElement element, Action completeCallback = null)
        {
            // Callback-only overloads use DEFAULT_SLIDE_ANIMATION_TIME, giving a 0.2 s slide.
            return ShowSlideInOut(element, DIRECTION.LEFT, true, DEFAULT_SLIDE_ANIMATION_TIME, completeCallback);
        }

        /// <summary>
        /// Slide from top animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement SlideFromTop(this FrameworkElement element, Action completeCallback = null)
        {
            return ShowSlideInOut(element, DIRECTION.TOP, true, DEFAULT_SLIDE_ANIMATION_TIME, completeCallback);
        }

        /// <summary>
        /// Slide from right animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement SlideFromRight(this FrameworkElement element, Action completeCallback = null)
        {
            return ShowSlideInOut(element, DIRECTION.RIGHT, true, DEFAULT_SLIDE_ANIMATION_TIME, completeCallback);
        }

        /// <summary>
        /// Slide from bottom animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement SlideFromBottom(this FrameworkElement element, Action completeCallback = null)
        {
            return ShowSlideInOut(element, DIRECTION.BOTTOM, true, DEFAULT_SLIDE_ANIMATION_TIME, completeCallback);
        }

        /// <summary>
        /// Slide to left animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement SlideToLeft(this FrameworkElement element, Action completeCallback = null)
        {
            return ShowSlideInOut(element, DIRECTION.LEFT, false, DEFAULT_SLIDE_ANIMATION_TIME, completeCallback);
        }

        /// <summary>
        /// Slide to top animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement SlideToTop(this FrameworkElement element, Action completeCallback = null)
        {
            return ShowSlideInOut(element, DIRECTION.TOP, false, DEFAULT_SLIDE_ANIMATION_TIME, completeCallback);
        }

        /// <summary>
        /// Slide to right animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement SlideToRight(this FrameworkElement element, Action completeCallback = null)
        {
            return ShowSlideInOut(element, DIRECTION.RIGHT, false, DEFAULT_SLIDE_ANIMATION_TIME, completeCallback);
        }

        /// <summary>
        /// Slide to bottom animation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="completeCallback">Animation complete callback</param>
        public static FrameworkElement SlideToBottom(this FrameworkElement element, Action completeCallback = null)
        {
            return ShowSlideInOut(element, DIRECTION.BOTTOM, false, DEFAULT_SLIDE_ANIMATION_TIME, completeCallback);
        }

        /// <summary>
        /// Slide In and Out animation
        /// </summary>
        /// <param name="element">Animation target element</param>
        /// <param name="direction">Direction condition</param>
        /// <param name="show">Slide In or Out animation condition</param>
        /// <param name="duration">Animation duration</param>
        /// <param name="completeCallback">Animation complete callback</param>
        private static FrameworkElement ShowSlideInOut(FrameworkElement element, DIRECTION direction, bool show, double duration, Action completeCallback)
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                var seconds = TimeSpan.FromSeconds(duration);
                var sb = new Storyboard { FillBehavior = FillBehavior.Stop };
                // The size is captured once, when the dispatcher runs this. An element whose
                // ActualHeight or ActualWidth is 0 animates from 0 to 0 and shows no motion.
                var size = (direction == DIRECTION.TOP || direction == DIRECTION.BOTTOM) ? element.ActualHeight : element.ActualWidth;
                // Animates layout Height or Width rather than a transform, so neighbouring
                // elements reflow on every frame.
                var param = (direction == DIRECTION.TOP || direction == DIRECTION.BOTTOM) ? "Height" : "Width";

                // Both directions run linearly over the full duration with no easing.
                var da = !show
                    ? new DoubleAnimation { From = size, To = 0, Duration = seconds }
                    : new DoubleAnimation { From = 0, To = size, Duration = seconds };

                // With FillBehavior.Stop the Height or Width falls back to its local value when
                // the slide ends.
                Storyboard.SetTargetProperty(da, new PropertyPath(param));
                Storyboard.SetTarget(da, element);

                sb.Children.Add(da);

                if (completeCallback is object)
                {
                    sb.Completed += (sender, args) => { completeCallback(); };
                }

                sb.Begin();
            });
            return element;
        }

        #endregion
    }
}
