/*
 * Declares the main window's routed commands as shared static instances and attaches keyboard
 * shortcuts to some of them. A RoutedCommand holds no logic itself: executing it routes through
 * the element tree until a CommandBinding for that same instance handles it. Menus, buttons and
 * key gestures that refer to the same field therefore all reach the same handler. The static
 * constructor runs before any field is first used, so the gestures are registered before any
 * binding sees the commands.
 */
using System.Windows.Input;

namespace MultiPointEditor.Common
{
    internal static class MainWindowCommands
    {
        /// <summary>
        /// Commands that get no gesture below, such as OpenRecentFC or ApplyRotation, are invoked
        /// only by elements that reference them directly.
        /// </summary>
        public static RoutedCommand ToggleInternalMode = new RoutedCommand();
        public static RoutedCommand OpenFC = new RoutedCommand();
        public static RoutedCommand OpenRecentFC = new RoutedCommand();
        public static RoutedCommand ImportFC = new RoutedCommand();
        public static RoutedCommand GenerateFC = new RoutedCommand();
        public static RoutedCommand GeneratePC = new RoutedCommand();
        public static RoutedCommand GenerateFsFC = new RoutedCommand();
        public static RoutedCommand SaveFC = new RoutedCommand();
        public static RoutedCommand SaveAsFC = new RoutedCommand();
        public static RoutedCommand Exit = new RoutedCommand();
        public static RoutedCommand ChangeField = new RoutedCommand();
        public static RoutedCommand ChangeDimension = new RoutedCommand();
        public static RoutedCommand ChangeHeader = new RoutedCommand();
        public static RoutedCommand EditSettings = new RoutedCommand();
        public static RoutedCommand ConvertTo2D = new RoutedCommand();
        public static RoutedCommand TruncateCorrection = new RoutedCommand();
        public static RoutedCommand NewMeasureTable = new RoutedCommand();
        public static RoutedCommand ImportMeasureList = new RoutedCommand();
        public static RoutedCommand LoadMeasureTable = new RoutedCommand();
        public static RoutedCommand SaveMeasureTable = new RoutedCommand();
        public static RoutedCommand ApplyOffset = new RoutedCommand();
        public static RoutedCommand ApplyRotation = new RoutedCommand();
        public static RoutedCommand ApplyScale = new RoutedCommand();
        public static RoutedCommand ApplyTrapezoid = new RoutedCommand();
        public static RoutedCommand ApplyBarrel = new RoutedCommand();
        public static RoutedCommand ApplyFlatPattern = new RoutedCommand();
        public static RoutedCommand ApplyProjection = new RoutedCommand();
        public static RoutedCommand Analyze = new RoutedCommand();
        public static RoutedCommand CopyAsTable = new RoutedCommand();
        public static RoutedCommand CopyAsList = new RoutedCommand();
        public static RoutedCommand SetCompareTable = new RoutedCommand();
        public static RoutedCommand CompareTables = new RoutedCommand();
        public static RoutedCommand Documentation = new RoutedCommand();
        public static RoutedCommand Log = new RoutedCommand();
        public static RoutedCommand About = new RoutedCommand();

        static MainWindowCommands()
        {
            // KeyGesture matches the modifier set exactly, so Ctrl+Alt+Shift+R cannot collide with
            // any other shortcut here.
            MainWindowCommands.ToggleInternalMode.InputGestures.Add((InputGesture)new KeyGesture(Key.R, ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift));
            MainWindowCommands.OpenFC.InputGestures.Add((InputGesture)new KeyGesture(Key.O, ModifierKeys.Control));
            MainWindowCommands.ImportFC.InputGestures.Add((InputGesture)new KeyGesture(Key.I, ModifierKeys.Control));
            MainWindowCommands.GenerateFC.InputGestures.Add((InputGesture)new KeyGesture(Key.G, ModifierKeys.Control));
            MainWindowCommands.SaveFC.InputGestures.Add((InputGesture)new KeyGesture(Key.S, ModifierKeys.Control));
            // Differs from SaveFC only by Shift; exact modifier matching keeps Ctrl+S and
            // Ctrl+Shift+S apart.
            MainWindowCommands.SaveAsFC.InputGestures.Add((InputGesture)new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift));
            MainWindowCommands.Exit.InputGestures.Add((InputGesture)new KeyGesture(Key.F4, ModifierKeys.Alt));
            // Function keys may be used without modifiers. WPF's KeyGesture rejects a bare letter
            // key with NotSupportedException, which is why every letter shortcut here carries
            // Control.
            MainWindowCommands.ChangeField.InputGestures.Add((InputGesture)new KeyGesture(Key.F3));
            MainWindowCommands.NewMeasureTable.InputGestures.Add((InputGesture)new KeyGesture(Key.N, ModifierKeys.Control));
            // Plain F4 scales, while Alt+F4 above is bound to Exit; the modifier difference keeps
            // them distinct.
            MainWindowCommands.ApplyScale.InputGestures.Add((InputGesture)new KeyGesture(Key.F4));
            MainWindowCommands.ChangeDimension.InputGestures.Add((InputGesture)new KeyGesture(Key.F5));
            MainWindowCommands.ChangeHeader.InputGestures.Add((InputGesture)new KeyGesture(Key.F6));
        }
    }
}
