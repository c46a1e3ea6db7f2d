/*
 * Provides a base for view models that keep property values in a dictionary, recompute dependent
 * values and forward change notifications. During construction, Init reflects over the concrete
 * type's public read-write properties and public methods. It captures the properties' initial
 * values as defaults, loads encrypted JSON settings, and links [DependsUpon] methods to the
 * property names they list. Set stores a changed value and goes through
 * RaisePropertyChangedDelayed and RaisePropertyChanged, which run linked methods at once or after
 * a debounce, call OnPropertyChanged and schedule Refresh. Refresh debounces the state-changed
 * callback by 100 ms, and a Dispatcher, when set, marshals method calls and notifications.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using System.Timers;
using Utils;

namespace ViewModelsBase
{
    public abstract class AViewModelBase : DynamicDictionary
    {
        /// <summary>
        /// Marks a property whose linked [DependsUpon] methods are run once near the end of Init,
        /// after settings are loaded and methods are mapped.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property)]
        protected class InvokeChangeOnInitialise : Attribute { }

        /// <summary>
        /// Gives a property a notification debounce in milliseconds: InitialiseValues copies Delay
        /// into PropertyDelayMap, and RaisePropertyChangedDelayed waits that long after the last
        /// change before raising it.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property)]
        protected class DelayChangeNotification : Attribute
        {
            public int Delay { get; set; }
        }

        /// <summary>
        /// Links a method to a property name so that a change to that property runs the method.
        /// MapDependsUpon reads these only from public methods declared on the concrete type, and
        /// it finds the fixed-delay subclasses below because attribute lookup includes derived
        /// attribute types.
        /// </summary>
        [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true)]
        protected class DependsUponAttribute : Attribute
        {
            public string DependencyName { get; }
            /// <summary>
            /// Milliseconds to wait after the last change before running the method; 0 means it
            /// runs inline during RaisePropertyChanged.
            /// </summary>
            public int Delay { get; set; } = 0;

            public DependsUponAttribute(string propertyName)
            {
                DependencyName = propertyName;
            }
        }

        /// <summary>
        /// Shorthand subclasses that preset Delay to the number in their name, e.g.
        /// DependsUpon50("Total") waits 50 ms.
        /// </summary>
        protected class DependsUpon50Attribute : DependsUponAttribute
        {
            public DependsUpon50Attribute(string propertyName) : base(propertyName) => Delay = 50;
        }
        protected class DependsUpon10Attribute : DependsUponAttribute
        {
            public DependsUpon10Attribute(string propertyName) : base(propertyName) => Delay = 10;
        }
        protected class DependsUpon100Attribute : DependsUponAttribute
        {
            public DependsUpon100Attribute(string propertyName) : base(propertyName) => Delay = 100;
        }
        protected class DependsUpon150Attribute : DependsUponAttribute
        {
            public DependsUpon150Attribute(string propertyName) : base(propertyName) => Delay = 150;
        }
        protected class DependsUpon250Attribute : DependsUponAttribute
        {
            public DependsUpon250Attribute(string propertyName) : base(propertyName) => Delay = 250;
        }
        protected class DependsUpon350Attribute : DependsUponAttribute
        {
            public DependsUpon350Attribute(string propertyName) : base(propertyName) => Delay = 350;
        }
        protected class DependsUpon500Attribute : DependsUponAttribute
        {
            public DependsUpon500Attribute(string propertyName) : base(propertyName) => Delay = 500;
        }

        /// <summary>
        /// One link between a dependency property and a method. Delay is the largest Delay among
        /// all of that method's attributes, not only the one that named this property.
        /// </summary>
        private class Method
        {
            internal int Delay = 0;
            internal string Name = "";
            internal MethodInfo MethodInfo;
        }

        /// <summary>
        /// Marks a property to be included in LoadSettings and SaveSettings. SettingsMap keys these
        /// entries by the property's own name.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property)]
        protected class SettingAttribute : Attribute
        {
            public string SettingName { get; set; } = "";
        }

        /// <summary>
        /// Callback Refresh runs after its 100 ms debounce; when null, Refresh does nothing.
        /// </summary>
        private readonly Action _Refresh;
        private readonly object RefreshTimerLock = new object();
        private System.Timers.Timer RefreshTimer;
        /// <summary>
        /// Maps a property name to every method linked to it; RaisePropertyChanged and
        /// InvokeInitialiseEvents look up entries here.
        /// </summary>
        private readonly IDictionary<string, List<Method>> PropertyToDependsUponMethodMap = new Dictionary<string, List<Method>>();
        /// <summary>
        /// Maps a method name to its link entries, which are the same Method instances held in
        /// PropertyToDependsUponMethodMap.
        /// </summary>
        private readonly IDictionary<string, List<Method>> DependsUponMethodMap = new Dictionary<string, List<Method>>();
        /// <summary>
        /// Pending debounce timers for delayed methods, keyed by method name, so a new change
        /// replaces the method's pending run.
        /// </summary>
        private readonly IDictionary<string, System.Threading.Timer> ActiveDelayMap = new Dictionary<string, System.Threading.Timer>();
        /// <summary>
        /// Public, non-special methods declared on the concrete type, keyed by name; when a name is
        /// overloaded, only the first overload is kept.
        /// </summary>
        protected IDictionary<string, MethodInfo> MethodMap = new Dictionary<string, MethodInfo>();
        /// <summary>
        /// Nesting counter rather than a flag: each DisableEvents = true must be matched by a false
        /// before events resume.
        /// </summary>
        private int _DisableEvents;
        /// <summary>
        /// Pending notification timers for properties with DelayChangeNotification, keyed by
        /// property name.
        /// </summary>
        private readonly IDictionary<string, Timer> ActivePropertyDelayMap = new Dictionary<string, Timer>();
        private readonly IDictionary<string, int> PropertyDelayMap = new Dictionary<string, int>();
        /// <summary>
        /// Guards creation of SaveTimer in SaveSettingsDelayed.
        /// </summary>
        private readonly object TimerLockObject = new object();

        /// <summary>
        /// Synchronous load/save variant; Init runs here, so all reflection, default capture and
        /// settings loading happen before a subclass constructor body runs.
        /// </summary>
        protected AViewModelBase(Action stateChanged, Func<string> onLoadData, Action<string> onSaveData)
        {
            _Refresh = stateChanged;
            OnSaveData = onSaveData;
            OnLoadData = onLoadData;
            Init();
        }

        protected AViewModelBase(Action stateChanged, Func<Task<string>> onLoadData, Func<string, Task> onSaveData)
        {
            _Refresh = stateChanged;
            OnSaveDataAsync = onSaveData;
            OnLoadDataAsync = onLoadData;
            Init();
        }

        /// <summary>
        /// Same as the first constructor, with the state-changed callback last.
        /// </summary>
        protected AViewModelBase(Func<string> onLoadData, Action<string> onSaveData, Action stateChanged) : this(stateChanged, onLoadData, onSaveData)
        {
        }

        /// <summary>
        /// Passes null async loaders, so LoadSettings returns early and SaveSettings does nothing
        /// unless OnSetSaveFunctions supplies them later.
        /// </summary>
        protected AViewModelBase(Action stateChanged) : this(stateChanged, (Func<Task<string>>)null, (Func<string, Task>)null) { }
        protected AViewModelBase() : this((Func<string>)null, (Action<string>)null, (Action)null) { }

        /// <summary>
        /// Hides the base indexer with a protected one that forwards to it; Get, Set and
        /// InitialiseValues store values through it.
        /// </summary>
        protected new object this[string ndx]
        {
            get => base[ndx];
            set => base[ndx] = value;
        }

        /// <summary>
        /// Selects the entries of PropertyMap that carry exactly one attribute of type t (inherited
        /// ones included), keeping the property-name keys.
        /// </summary>
        private Dictionary<string, PropertyInfo> GetAttributeMap(Type t)
        {
            return PropertyMap.Select(PropertyInfo => new { PropertyInfo, Attr = PropertyInfo.Value.GetCustomAttributes(t, true) })
                .Where(entry => entry.Attr.Length == 1)
                .Select(entry => entry.PropertyInfo)
                .ToDictionary(prop => prop.Key,
                prop => prop.Value);
        }

        /// <summary>
        /// Debounces the state-changed callback: each call restarts a single 100 ms one-shot timer.
        /// For example, calls at 0, 40 and 80 ms produce one callback at about 180 ms. The timer is
        /// created lazily under RefreshTimerLock, and the callback runs on a timer thread, not
        /// through Dispatcher.
        /// </summary>
        public void Refresh()
        {
            lock (RefreshTimerLock)
            {
                if (_Refresh != null)
                {
                    if (RefreshTimer == null)
                    {
                        RefreshTimer = new Timer(100) { AutoReset = false };
                        RefreshTimer.Elapsed += delegate (object _, ElapsedEventArgs _)
                        {
                            _Refresh?.Invoke();
                        };
                    }
                    RefreshTimer.Stop();
                    RefreshTimer.Start();
                }
            }
        }

        protected virtual void OnInitialised()
        {
        }

        /// <summary>
        /// Restores the captured defaults with events suppressed, so the direct indexer writes
        /// trigger no dependent methods. Exceptions are swallowed, and the finally block always
        /// lifts the suppression, even after a failure.
        /// </summary>
        protected virtual void SetDefaultValues()
        {
            DisableEvents = true;
            try
            {
                InitialiseValues();
                Refresh();
            }
            catch { }
            finally
            {
                DisableEvents = false;
            }
        }

        protected void ResetValues()
        {
            SetDefaultValues();
        }

        protected virtual void OnFetchValues() { }

        /// <summary>
        /// The order matters. PropertyMap must exist before settings and defaults are read.
        /// Defaults are captured before LoadSettings overwrites them. MapMethods and MapDependsUpon
        /// run after LoadSettings, so property sets made while loading raise notifications but run
        /// no dependent methods. LoadSettings is async void, so with an async loader the load can
        /// finish after Init returns.
        /// </summary>
        private void Init()
        {
            MapProperties();
            InitialiseSettings();
            OnFetchValues();
            InitialiseValues();
            LoadSettings();
            MapMethods();
            MapDependsUpon();
            InvokeInitialiseEvents();
            OnInitialised();
        }

        protected bool EventsDisabled => DisableEvents;

        /// <summary>
        /// Example: true, true, false leaves the counter at 1, so events stay disabled; a false at
        /// zero is ignored rather than going negative.
        /// </summary>
        protected bool DisableEvents
        {
            get => _DisableEvents > 0;
            set
            {
                if (value) _DisableEvents++;
                else if (_DisableEvents > 0) _DisableEvents--;
            }
        }

        protected virtual void OnPropertyChanged(string name = null) { }

        public Action<Action> Dispatcher = null;

        /// <summary>
        /// Invokes a parameterless method on this instance, through Dispatcher when one is set.
        /// Exceptions from the method are written to Debug output and not rethrown, so one failing
        /// dependent method does not stop the others.
        /// </summary>
        private void MethodInvoke(MethodBase methodInfo)
        {
            if (methodInfo != null)
            {
                if (Dispatcher != null) Dispatcher.Invoke(() => { try { methodInfo.Invoke(this, Array.Empty<object>()); } catch (Exception E) { Debug.WriteLine(E); } });
                else
                {
                    try
                    {
                        methodInfo.Invoke(this, Array.Empty<object>());
                    }
                    catch (Exception E)
                    {
                        Debug.WriteLine(E);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels and disposes a pending delayed run for the named method, if one exists. Callers
        /// in this file hold the ActiveDelayMap lock while calling it.
        /// </summary>
        public void StopDelay(string functionName)
        {
            if (ActiveDelayMap.TryGetValue(functionName, out System.Threading.Timer timer))
            {
                ActiveDelayMap.Remove(functionName);
                timer.Change(-1, -1);
                timer.Dispose();
            }
        }

        /// <summary>
        /// Does nothing while events are disabled. Otherwise each method linked to the property
        /// either runs inline (Delay 0) or is debounced per method name, and then OnPropertyChanged
        /// and Refresh follow for the property itself.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (!DisableEvents)
            {
                if (PropertyToDependsUponMethodMap.TryGetValue(propertyName, out List<Method> CalculatedPropertyList))
                {
                    foreach (Method CalculatedProperty in CalculatedPropertyList)
                    {
                        var MethodInfo = CalculatedProperty.MethodInfo;
                        string Name = CalculatedProperty.Name;
                        // A delayed method replaces any pending timer for the same method. For
                        // example, with Delay 50, changes at 0 and 30 ms run the method once at
                        // about 80 ms. When it fires, it raises OnPropertyChanged again for the
                        // property that scheduled it and refreshes.
                        if (CalculatedProperty.Delay > 0)
                        {
                            lock (ActiveDelayMap)
                            {
                                StopDelay(Name);
                                ActiveDelayMap[Name] = new System.Threading.Timer((_) =>
                                {
                                    try
                                    {
                                        // The timer removes and disposes itself under the lock
                                        // before invoking, so a change arriving during the run
                                        // schedules a fresh timer instead of finding this one.
                                        lock (ActiveDelayMap)
                                        {
                                            System.Threading.Timer Timer = ActiveDelayMap[Name];
                                            ActiveDelayMap.Remove(Name);
                                            Timer.Dispose();
                                        }
                                        MethodInvoke(MethodInfo);
                                        if (Dispatcher != null)
                                        {
                                            Dispatcher.Invoke(() =>
                                            {
                                                OnPropertyChanged(propertyName);
                                            });
                                        }
                                        else OnPropertyChanged(propertyName);

                                        Refresh();
                                    }
                                    catch { }
                                }, Name, CalculatedProperty.Delay, -1);
                            }
                        }
                        else MethodInvoke(MethodInfo);
                    }
                }

                if (Dispatcher != null)
                {
                    Dispatcher.Invoke(() =>
                    {
                        OnPropertyChanged(propertyName);
                    });
                }
                else OnPropertyChanged(propertyName);

                Refresh();
            }
        }

        /// <summary>
        /// Returns the stored value cast to T, which throws if the stored type differs. When the
        /// name is missing, a non-null default is stored so later reads find it, while a null
        /// default is returned without being stored.
        /// </summary>
        protected T Get<T>(string name, T defaultValue)
        {
            if (TryGetValue(name, out object value)) return (T)value;
            else
            {
                if (defaultValue != null) this[name] = defaultValue;
                return defaultValue;
            }
        }

        protected T Get<T>(string name) => Get<T>(name, default(T));

        protected T Get<T>(Expression<Func<T>> expression, T defaultValue) => Get<T>(PropertyName(expression), defaultValue);

        /// <summary>
        /// Stores the produced initial value (or default(T) when no factory is given) on first
        /// read, even when it is null, and then returns it through the stored entry.
        /// </summary>
        protected T Get<T>(string name, Func<T> initialValue)
        {
            if (TryGetValue(name, out object value)) return (T)value;
            else
            {
                this[name] = initialValue == null ? default(T) : initialValue();
                return Get<T>(name);
            }
        }

        protected T Get<T>(Expression<Func<T>> expression, Func<T> initialValue) => Get(PropertyName(expression), initialValue);

        /// <summary>
        /// A change counts only when the stored value differs by Equals (two nulls are equal). A
        /// property never stored before always counts, so its first Set always notifies.
        /// </summary>
        protected void Set<T>(Expression<Func<T>> expression, T value)
        {
            string Property = PropertyName(expression);
            if (TryGetValue(Property, out object _value))
            {
                object k = _value;
                if (k == null ? value == null : k.Equals(value)) return;
            }

            this[Property] = value;
            RaisePropertyChangedDelayed(Property);
        }

        /// <summary>
        /// Runs the linked methods of each [InvokeChangeOnInitialise] property once, directly,
        /// without OnPropertyChanged or Refresh.
        /// </summary>
        private void InvokeInitialiseEvents()
        {
            foreach (KeyValuePair<string, PropertyInfo> PropertyMap in GetAttributeMap(typeof(InvokeChangeOnInitialise)))
            {
                if (PropertyToDependsUponMethodMap.TryGetValue(PropertyMap.Key, out List<Method> MethodList))
                {
                    foreach (var Method in MethodList) MethodInvoke(Method.MethodInfo);
                }
            }
        }

        private IEnumerable<MethodInfo> _MethodInfos;
        /// <summary>
        /// Public methods of the runtime type, read once by reflection and cached.
        /// </summary>
        private IEnumerable<MethodInfo> MethodInfos => _MethodInfos ?? (_MethodInfos = GetType().GetMethods().ToList());

        private void MapMethods()
        {
            string FullName = GetType().FullName;

            // Filtering on the runtime type's full name keeps only methods declared by the
            // most-derived class, so methods declared in intermediate base classes are not mapped.
            MethodMap = MethodInfos.Where(M => !M.IsSpecialName && M.IsPublic && M.DeclaringType != null && M.DeclaringType.FullName == FullName)
                .GroupBy(M => M.Name)
                .Select(G => G.First())
                .ToDictionary(method => method.Name, method => method);
        }

        private void MapDependsUpon()
        {
            foreach (var MethodInfoKVP in MethodMap)
            {
                var Method = MethodInfoKVP.Value;
                var Attributes = Method.GetCustomAttributes(typeof(DependsUponAttribute), true).Cast<DependsUponAttribute>();
                // Sorting by descending Delay makes OrderedList[0] the largest delay, which is
                // then applied to every dependency of this method. Example: [DependsUpon50("A")]
                // plus [DependsUpon("B")] makes changes to both A and B wait 50 ms.
                var OrderedList = Attributes.OrderByDescending(A => A.Delay).ToList();
                if (OrderedList.Count > 0)
                {
                    int Delay = OrderedList[0].Delay;
                    string MethodName = Method.Name;
                    if (!DependsUponMethodMap.TryGetValue(MethodName, out List<Method> CalculatedPropertyList)) DependsUponMethodMap.Add(MethodName, CalculatedPropertyList = new List<Method>());
                    foreach (var MethodAttribute in OrderedList)
                    {
                        string PropertyName = MethodAttribute.DependencyName;
                        if (!PropertyToDependsUponMethodMap.TryGetValue(PropertyName, out List<Method> MethodList)) PropertyToDependsUponMethodMap.Add(PropertyName, MethodList = new List<Method>());
                        var info = new Method() { Name = MethodName, Delay = Delay, MethodInfo = Method };
                        MethodList.Add(info);
                        CalculatedPropertyList.Add(info);
                    }
                }
            }
        }

        private IEnumerable<PropertyInfo> _PropertyInfos;
        private IEnumerable<PropertyInfo> PropertyInfos => _PropertyInfos ?? (_PropertyInfos = GetType().GetProperties().ToList());

        /// <summary>
        /// For a property with a DelayChangeNotification entry, each call restarts a one-shot
        /// timer, and RaisePropertyChanged runs only when it elapses. Other properties are raised
        /// immediately. The timer removes its own map entry before raising, so the next change
        /// creates a new timer.
        /// </summary>
        public void RaisePropertyChangedDelayed(string propertyName)
        {
            lock (PropertyDelayMap)
            {
                if (PropertyDelayMap.TryGetValue(propertyName, out int delayInMs))
                {
                    lock (ActivePropertyDelayMap)
                    {
                        if (ActivePropertyDelayMap.TryGetValue(propertyName, out System.Timers.Timer Timer))
                        {
                            Timer.Stop();
                            Timer.Start();
                        }
                        else
                        {
                            Timer = new Timer(delayInMs) { AutoReset = false };
                            Timer.Elapsed += delegate (object _, ElapsedEventArgs _)
                            {
                                Timer.Stop();
                                Timer.Dispose();
                                lock (ActivePropertyDelayMap)
                                {
                                    ActivePropertyDelayMap.Remove(propertyName);
                                }
                                RaisePropertyChanged(propertyName);
                            };
                            ActivePropertyDelayMap[propertyName] = Timer;
                            Timer.Start();
                        }
                    }
                    return;
                }
            }
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Accepts only a member-access body: () =&gt; Title yields "Title", while a body such as a
        /// method call throws ArgumentException.
        /// </summary>
        private static string PropertyName<T>(Expression<Func<T>> expression)
        {
            if (!(expression.Body is MemberExpression p)) throw new ArgumentException("expression must be a property expression");
            return p.Member.Name;
        }

        private void MapProperties()
        {
            string FullName = GetType().FullName;
            // Only public read-write properties declared on the runtime type itself are mapped, by
            // name; they drive defaults, settings and InvokeChangeOnInitialise.
            PropertyMap = PropertyInfos.Where(P => P.GetMethod != null && P.GetMethod.IsPublic && P.SetMethod != null && P.SetMethod.IsPublic && P.DeclaringType != null && P.DeclaringType.FullName == FullName)
                .ToDictionary(prop => prop.Name, prop => prop);
        }

        private IDictionary<string, object> DefaultValues;

        /// <summary>
        /// On the first call, reads every mapped property through its getter and keeps the non-null
        /// results as defaults. Each call then writes those defaults into the dictionary and
        /// rebuilds PropertyDelayMap from [DelayChangeNotification]. ResetValues therefore returns
        /// properties to the values seen when the object was constructed.
        /// </summary>
        private void InitialiseValues()
        {
            if (PropertyMap != null)
            {
                if (DefaultValues == null) // Map the default values
                {
                    DefaultValues = new Dictionary<string, object>();
                    foreach (var prop in PropertyMap)
                    {
                        object ov = prop.Value.GetValue(this);
                        if (ov != null) DefaultValues[prop.Key] = ov;
                    }
                }

                foreach (var prop in PropertyMap)
                {
                    string Key = prop.Key;
                    if (DefaultValues.TryGetValue(Key, out object ov)) this[Key] = ov;
                }

                foreach (KeyValuePair<string, PropertyInfo> prop in GetAttributeMap(typeof(DelayChangeNotification)))
                {
                    IEnumerable<AViewModelBase.DelayChangeNotification> attributes = Attribute.GetCustomAttributes(prop.Value, typeof(DelayChangeNotification)).Cast<DelayChangeNotification>();
                    DelayChangeNotification attribute = attributes.FirstOrDefault();
                    if (attribute != null)
                    {
                        PropertyDelayMap[prop.Key] = attribute.Delay;
                    }
                }
            }
        }

        private IDictionary<string, PropertyInfo> PropertyMap;

        /// <summary>
        /// Hook to replace the synchronous loader and saver. Init calls it with the current
        /// synchronous delegates before building SettingsMap.
        /// </summary>
        protected virtual void OnSetSaveFunctions(Func<string> onLoadData, Action<string> onSaveData)
        {
            OnLoadData = onLoadData;
            OnSaveData = onSaveData;
        }

        protected virtual void OnSetSaveFunctions(Func<Task<string>> onLoadData, Func<string, Task> onSaveData)
        {
            OnLoadDataAsync = onLoadData;
            OnSaveDataAsync = onSaveData;
        }

        private IDictionary<string, PropertyInfo> SettingsMap;

        protected virtual void AfterLoadSettings() { }

        /// <summary>
        /// Uses the async loader in preference to the sync one and returns when neither is set.
        /// Each stored JSON key that matches a [Setting] property is converted to that property's
        /// type and assigned through its setter, so Set's change handling applies. A failed
        /// conversion is logged and only that key is skipped.
        /// </summary>
        public async void LoadSettings()
        {
            if (SettingsMap != null)
            {
                string SaveData;
                try
                {
                    if (OnLoadDataAsync != null) SaveData = await OnLoadDataAsync();
                    else if (OnLoadData != null) SaveData = OnLoadData();
                    else return;
                    if (SaveData.IsNotNullOrWhiteSpace())
                    {
                        // Saved data is encrypted JSON. A loader, decrypt or parse failure skips the
                        // whole load, including AfterLoadSettings and Refresh.
                        string SerializedObject = Utils.Encryption.Decrypt(SaveData);
                        JObject Settings = JsonConvert.DeserializeObject<JObject>(SerializedObject);

                        if (Settings != null)
                        {
                            lock (SettingsMap)
                            {
                                foreach (var Setting in Settings)
                                {
                                    if (SettingsMap.TryGetValue(Setting.Key, out PropertyInfo Info))
                                    {
                                        try
                                        {
                                            var Value = Setting.Value?.ToObject(Info.PropertyType);
                                            Info.SetValue(this, Value);
                                        }
                                        catch (Exception Exception)
                                        {
                                            Console.WriteLine(Exception);
                                        }
                                    }
                                    Info = null;
                                }
                            }
                        }
                    }
                    AfterLoadSettings();

                    Refresh();
                }
                catch (Exception E)
                {
                    Console.WriteLine(E);
                }
            }
        }

        private Func<string> OnLoadData = null;
        private Action<string> OnSaveData = null;
        private Func<Task<string>> OnLoadDataAsync = null;
        private Func<string, Task> OnSaveDataAsync = null;

        protected virtual void BeforeSaveSettings() { }

        /// <summary>
        /// Runs only when a saver exists and at least one [Setting] property is mapped.
        /// BeforeSaveSettings runs first, through Dispatcher when set. The current getter values
        /// are then written to a JSON object, encrypted and handed to the async saver in preference
        /// to the sync one. Any exception after BeforeSaveSettings is swallowed.
        /// </summary>
        public async void SaveSettings()
        {
            if ((OnSaveData != null || OnSaveDataAsync != null) && SettingsMap != null && SettingsMap.Count > 0)
            {
                if (Dispatcher != null) Dispatcher.Invoke(() => BeforeSaveSettings());
                else BeforeSaveSettings();
                try
                {
                    JObject SettingsObject = new JObject();
                    lock (SettingsMap)
                    {
                        foreach (KeyValuePair<string, PropertyInfo> Settings in SettingsMap)
                            SettingsObject.Add(new JProperty(Settings.Key, Settings.Value.GetValue(this)));
                    }

                    string SettingsJSON = JsonConvert.SerializeObject(SettingsObject);

                    string SaveData = Utils.Encryption.Encrypt(SettingsJSON);

                    if (OnSaveDataAsync != null) await OnSaveDataAsync(SaveData);
                    else OnSaveData?.Invoke(SaveData);
                }
                catch { }
            }
        }

        private Timer SaveTimer;

        private void InitialiseSettings()
        {
            OnSetSaveFunctions(OnLoadData, OnSaveData);
            SettingsMap = GetAttributeMap(typeof(SettingAttribute));
        }


        /// <summary>
        /// Debounces saving: each call restarts one shared timer, so a burst of calls saves once.
        /// The interval comes from the call that created the timer; later calls restart it with
        /// that interval.
        /// </summary>
        public void SaveSettingsDelayed(int delayInMs = 250)
        {
            Timer Timer;
            lock (TimerLockObject)
            {
                Timer = SaveTimer;
                if (Timer == null)
                {
                    Timer = SaveTimer = new Timer(delayInMs) { AutoReset = false };
                    Timer.Elapsed += delegate (object _, ElapsedEventArgs _)
                    {
                        SaveSettings();
                    };
                }
            }
            Timer.Stop();
            Timer.Start();
        }

        /// <summary>
        /// Saves on finalization under the same conditions as SaveSettings.
        /// </summary>
        ~AViewModelBase()
        {
            SaveSettings();
        }
    }

    /// <summary>
    /// Concrete variant of AViewModelBase that exposes constructor overloads; ones without a
    /// state-changed callback pass null, so Refresh does nothing for them.
    /// </summary>
    public class ViewModelBase : AViewModelBase
    {
        protected ViewModelBase(Action stateChanged) : base(stateChanged, (Func<Task<string>>)null, (Func<string, Task>)null) { }
        protected ViewModelBase() { }
        protected ViewModelBase(Action stateChanged, Func<string> onLoadData, Action<string> onSaveData) : base(stateChanged, onLoadData, onSaveData) { }
        protected ViewModelBase(Func<string> onLoadData, Action<string> onSaveData) : base(null, onLoadData, onSaveData) { }
        protected ViewModelBase(Func<string> onLoadData, Action<string> onSaveData, Action stateChanged) : base(stateChanged, onLoadData, onSaveData) { }
        protected ViewModelBase(Func<Task<string>> onLoadData, Func<string, Task> onSaveData, Action stateChanged) : base(stateChanged, onLoadData, onSaveData) { }
    }
}
