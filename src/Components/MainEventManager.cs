/*
 * Static relay between windows: tray, close and remember-tray requests go through these plain
 * Action fields to the main window's handlers, and a call with no subscribers does nothing.
 */
using System;

namespace PrileDex.Components
{  
    public static class MainEventManager
    {

        public static Action EventToTray;
        public static Action EventCloseMainWindow;
        public static Action EventRememberTray;
        public static void OnToTray()
        {
            EventToTray?.Invoke();
        }

        public static void OnCloseMainWindow()
        {
            EventCloseMainWindow?.Invoke();
        }

        public static void OnRememberTray()
        {
            EventRememberTray?.Invoke();
        }
    }
}
