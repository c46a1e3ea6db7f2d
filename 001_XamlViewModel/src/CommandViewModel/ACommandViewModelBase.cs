using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using ViewModelsBase;

namespace CommandViewModel
{
	/// <summary>
	/// The command layer over AViewModelBase: change notices for bindings, Commands["X"] running the
	/// model's Execute_X, and the Get/Set forms keyed by the calling property.
	/// </summary>
	public abstract class ACommandViewModelBase : AViewModelBase, INotifyPropertyChanged
	{
		/// <summary>
		/// Keeps a call such as Get(() => S, "") on the (expression, default value) overload.
		/// </summary>
		public struct CallerTag { }

		public event PropertyChangedEventHandler PropertyChanged;

		protected ACommandViewModelBase(Func<string> onLoadData, Action<string> onSaveData) : base((Action)null, onLoadData, onSaveData) { }

		protected ACommandViewModelBase(Func<string> onLoadData, Action<string> onSaveData, Action onStateChanged) : base(onStateChanged, onLoadData, onSaveData) { }

		private Dictionary<string, List<string>> DependentProperties;

		/// <summary>
		/// Raises the notice for the property and for each property marked [DependsUpon] on it.
		/// </summary>
		protected override void OnPropertyChanged(string name = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
			DependentProperties ??= GetType().GetProperties()
			                                 .SelectMany(p => p.GetCustomAttributes<DependsUponAttribute>(true).Select(a => (a.DependencyName, p.Name)))
			                                 .GroupBy(d => d.DependencyName)
			                                 .ToDictionary(g => g.Key, g => g.Select(d => d.Name).ToList());
			if (name != null && DependentProperties.TryGetValue(name, out List<string> Dependents))
			{
				foreach (string Dependent in Dependents)
					OnPropertyChanged(Dependent);
			}
		}

		public virtual string HelpUri { get; set; } = "";

		protected virtual Task Execute_RefreshViewModel_Async(string information) => Task.CompletedTask;

		private CommandMap _Commands;
		public CommandMap Commands => _Commands ??= new CommandMap(this);

		/// <summary>
		/// Get(() => Prop) reads the property Prop of this model; any other expression, as in
		/// get => Get(() => ""), is the initial value of the calling property.
		/// </summary>
		protected T Get<T>(Expression<Func<T>> expression, CallerTag _ = default, [CallerMemberName] string caller = null)
		{
			if (expression.Body is MemberExpression Member && Member.Member is PropertyInfo Property && Property.DeclaringType != null
			    && Property.DeclaringType.IsInstanceOfType(this))
				return Get<T>(Property.Name);
			return TryGetValue(caller, out object Value) ? (T)Value : Get(caller, expression.Compile());
		}

		protected void Set<T>(T value, CallerTag _ = default, [CallerMemberName] string caller = null)
		{
			if (TryGetValue(caller, out object Current) && (Current == null ? value == null : Current.Equals(value)))
				return;
			this[caller] = value;
			RaisePropertyChangedDelayed(caller);
		}

		public class CommandMap
		{
			private readonly ACommandViewModelBase Owner;
			private readonly Dictionary<string, ICommand> Map = new Dictionary<string, ICommand>();

			internal CommandMap(ACommandViewModelBase owner) => Owner = owner;

			public ICommand this[string name]
			{
				get
				{
					lock (Map)
					{
						if (!Map.TryGetValue(name, out ICommand Command))
							Map[name] = Command = new MethodCommand(Owner, name);
						return Command;
					}
				}
			}
		}

		/// <summary>
		/// Runs Execute_X (or Execute_X_Async, or X itself) of the model. The command parameter is
		/// the first argument where the method takes one; the others get their defaults. A Task
		/// that the method returns is awaited.
		/// </summary>
		private class MethodCommand : ICommand
		{
			private readonly ACommandViewModelBase Owner;
			private readonly string Name;
			private MethodInfo _Method;

			internal MethodCommand(ACommandViewModelBase owner, string name)
			{
				Owner = owner;
				Name = name;
			}

			public event EventHandler CanExecuteChanged { add { } remove { } }

			public bool CanExecute(object parameter) => true;

			private MethodInfo Method
			{
				get
				{
					const BindingFlags FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
					var Type = Owner.GetType();
					return _Method ??= Find(Type, "Execute_" + Name, FLAGS) ?? Find(Type, "Execute_" + Name + "_Async", FLAGS) ?? Find(Type, Name, FLAGS)
					                   ?? throw new MissingMethodException(Type.FullName, "Execute_" + Name);
				}
			}

			private static MethodInfo Find(Type type, string name, BindingFlags flags)
			{
				for (; type != null; type = type.BaseType)
				{
					foreach (var M in type.GetMethods(flags | BindingFlags.DeclaredOnly))
					{
						if (M.Name == name)
							return M;
					}
				}
				return null;
			}

			public async void Execute(object parameter)
			{
				var Parameters = Method.GetParameters();
				var Args = new object[Parameters.Length];
				for (int i = 0; i < Parameters.Length; i++)
				{
					var P = Parameters[i];
					if (i == 0 && parameter != null)
						Args[i] = P.ParameterType.IsInstanceOfType(parameter) ? parameter : Convert.ChangeType(parameter, P.ParameterType);
					else if (P.HasDefaultValue)
						Args[i] = P.DefaultValue;
					else
						Args[i] = P.ParameterType.IsValueType ? Activator.CreateInstance(P.ParameterType) : null;
				}
				if (Method.Invoke(Owner, Args) is Task Running)
					await Running;
			}
		}
	}
}
