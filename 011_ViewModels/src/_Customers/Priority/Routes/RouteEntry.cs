/*
 * Holds one route's name and device-enabled flag, plus a delete mark, for binding in the UI. The
 * Original* setters seed the saved and editable values quietly. The editable setters raise
 * PropertyChanged and then call the matching callback, so an owner can react to each user edit.
 */
using System.ComponentModel;

using Protocol.Data;
using Ids;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace ViewModels._Customers.Priority.Routes
{
    public class RouteEntry : INotifyPropertyChanged
    {
        public delegate Task OnChangeEvent(RouteEntry entry);
        public delegate void OnDeleteChangeEvent(RouteEntry entry);
        /// <summary>
        /// The setters do not await the Task these callbacks return. Each callback is called after
        /// PropertyChanged, and only when it is assigned.
        /// </summary>
        public OnChangeEvent OnEnableChange;
        public OnChangeEvent OnRouteChange;
        public OnDeleteChangeEvent OnDeleteChange;

        private bool _Delete = false;
        private bool _EnabledOnDevice = false;
        private bool _OriginalEnabledOnDevice = false;

        public string _RouteName;
        public string RouteName
        {
            get => _RouteName;
            set
            {
                _RouteName = value;
                OnPropertyChanged(nameof(RouteName));
                OnRouteChange?.Invoke(this);
            }
        }

        public string _OriginalRoutName;
        public string OriginalRoutName
        {
            get => _OriginalRoutName;
            set
            {
                // Writes the backing field directly, so loading a saved name raises no RouteName
                // notification and does not fire OnRouteChange.
                _OriginalRoutName = value;
                _RouteName = value;
            }
        }

        public bool EnabledOnDevice
        {
            get => _EnabledOnDevice;
            set
            {
                _EnabledOnDevice = value;
                OnPropertyChanged(nameof(EnabledOnDevice));
                OnEnableChange?.Invoke(this);
            }
        }

        public bool OriginalEnabledOnDevice
        {
            get => _OriginalEnabledOnDevice;
            set
            {
                _OriginalEnabledOnDevice = value;
                // Sets the editable flag through its field, so OnEnableChange does not fire and no
                // EnabledOnDevice notification is raised.
                _EnabledOnDevice = value;
                OnPropertyChanged(nameof(OriginalEnabledOnDevice));
            }
        }

        public bool Delete 
        { 
            get => _Delete;
            set
            {
                _Delete = value;
                OnPropertyChanged(nameof(Delete));
                OnDeleteChange?.Invoke(this);
            }
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
