using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Protocol.Data;

namespace ViewModels.Roles
{
    /// <summary>
    /// One row of the role list: the role's name, its admin and driver switches, the tick used to
    /// pick rows for deletion, and the menu areas the role grants (Role). Every change is reported
    /// to OnChanged with the name of the property that changed.
    /// </summary>
    public class CheckableRole : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Func<string, CheckableRole, Task> OnChanged;

        /// <summary>
        /// The menu areas. Null when the role carries none, as for the empty selection.
        /// </summary>
        public Role Role { get; set; }

        /// <summary>
        /// The name the role had on the server. Empty for a role added on this screen.
        /// </summary>
        public string OriginalName { get; }

        /// <summary>
        /// A role that came from the server and was given another name is saved as a rename.
        /// </summary>
        public bool IsRename => OriginalName != "" && Name != OriginalName;

        private string _Name;
        public string Name
        {
            get => _Name;
            set => Change(ref _Name, value);
        }

        private bool _Checked;
        public bool Checked
        {
            get => _Checked;
            set => Change(ref _Checked, value);
        }

        private bool _IsAdmin;
        public bool IsAdmin
        {
            get => _IsAdmin;
            set => Change(ref _IsAdmin, value);
        }

        private bool _IsDriver;
        public bool IsDriver
        {
            get => _IsDriver;
            set => Change(ref _IsDriver, value);
        }

        /// <summary>
        /// A new role: no areas granted yet.
        /// </summary>
        public CheckableRole(string name) : this(name, "", new Role { Name = name })
        {
        }

        /// <summary>
        /// A role from its name and the JSON of its menu areas; empty JSON gives no areas.
        /// </summary>
        public CheckableRole(string name, string jsonObject) : this(name, name, JsonConvert.DeserializeObject<Role>(jsonObject ?? ""))
        {
        }

        /// <summary>
        /// A role as the server holds it; the menu areas are read from its JsonObject.
        /// </summary>
        public CheckableRole(Role role) : this(role.Name, role.JsonObject)
        {
            _IsAdmin = role.IsAdministrator;
            _IsDriver = role.IsDriver;
        }

        private CheckableRole(string name, string originalName, Role role)
        {
            _Name = name;
            OriginalName = originalName;
            Role = role;
        }

        private void Change<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                OnChanged?.Invoke(propertyName, this);
            }
        }
    }
}
