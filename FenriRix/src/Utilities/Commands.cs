/*
 * Wraps delegates of several shapes into RelayCommand objects so view models can bind methods to
 * commands without writing the lambdas themselves. The sync factories run the delegate on the
 * calling thread. The async ones hand it to Task.Run and return at once, discarding the task, so
 * the caller never observes exceptions thrown inside.
 */
using RenvarelLib.Wpf.Commands;
using System;
using System.Threading.Tasks;

namespace FenriRix.Utilities {
	public static class Commands {
		public static RelayCommand NewSyncCommand( Action<object> action ) {
			return new RelayCommand(action);
		}

		public static RelayCommand NewSyncCommand( Action action ) {
			return new RelayCommand( obj => action() );
		}

		public static RelayCommand NewSyncCommand<T>( Action<T> action ) {
			// The command parameter is cast to T, so a parameter of another type throws
			// InvalidCastException when the command executes.
			return new RelayCommand( obj => action( (T)obj ) );
		}

		public static RelayCommand NewAsyncCommand<T>( Action<T> action ) {
			return new RelayCommand( obj => { Task.Run( () => action( (T)obj ) ); } );
		}

		public static RelayCommand NewAsyncCommand( Action<object> action ) {
			return new RelayCommand( obj => { Task.Run( () => action( obj ) ); } );
		}

		public static RelayCommand NewAsyncCommand( Action action ) {
			return new RelayCommand( obj => { Task.Run( action ); } );
		}

		public static RelayCommand NewAsyncFunctionCommand(Func<Task> func) {
			// The lambda is async void, so Execute returns at the first incomplete await inside
			// func.
			return new RelayCommand(async obj => await func());
		}

		public static RelayCommand NewEventCommand( object sender, Func<EventHandler> getEvent ) {
			// getEvent is read when the command runs, not when it is built, so handlers attached
			// later are still raised; a null result does nothing.
			return new RelayCommand( obj => getEvent()?.Invoke( sender, null ) );
		}
	}

}
