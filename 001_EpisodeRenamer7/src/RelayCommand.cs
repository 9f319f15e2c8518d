using System;
using System.Windows.Input;

namespace EpisodeRenamer7
{
	/// <summary>
	/// A command that runs an action with the command parameter; it can always execute.
	/// </summary>
	public class RelayCommand : ICommand
	{
		private readonly Action<object> execute;

		public RelayCommand(Action<object> execute)
		{
			this.execute = execute;
		}

		public event EventHandler CanExecuteChanged { add { } remove { } }

		public bool CanExecute(object parameter) => true;

		public void Execute(object parameter) => this.execute(parameter);
	}
}
