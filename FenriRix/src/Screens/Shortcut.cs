/*
 * Groups a WPF key, its modifier keys and an object-taking action into one plain shortcut record.
 */
using System;
using System.Windows.Input;

namespace FenriRix.Screens
{
    public class Shortcut
    {
        public Key Key;
        public ModifierKeys Modifier;
        public Action<Object> Command;
    }
}
