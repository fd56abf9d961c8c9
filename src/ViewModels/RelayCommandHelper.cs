/*
 * The two methods share a set of running commands, locked on itself. RunMethodAsync keeps a
 * command in the set while its work runs on the thread pool, and GetCanExecuteBool answers false
 * for as long as the command is in it.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.CommandWpf;

namespace ViewModels
{
    /// <summary>
    /// Runs a command's work off the calling thread; while it runs the command cannot execute
    /// again.
    /// </summary>
    public static class RelayCommandHelper
    {
        private static readonly HashSet<RelayCommand> Running = new HashSet<RelayCommand>();

        public static async Task RunMethodAsync(Expression<Func<RelayCommand>> command, RelayCommand relayCommand, Action method)
        {
            lock (Running) Running.Add(relayCommand);
            try
            {
                await Task.Run(method);
            }
            finally
            {
                // Removal happens in finally, so a command whose work throws can execute again,
                // and the exception still reaches whoever awaits.
                lock (Running) Running.Remove(relayCommand);
            }
        }

        public static bool GetCanExecuteBool(Expression<Func<RelayCommand>> command)
        {
            // Compiling the expression on each call reads the command's current value from its
            // property.
            var relayCommand = command.Compile()();
            lock (Running) return !Running.Contains(relayCommand);
        }
    }
}
