/*
 * Checks that the static MainEventManager events route each call to its own subscribers. The first
 * test hooks counting handlers onto all three events, fires them one at a time and checks the
 * counts, then unhooks them. The second fires every event without adding handlers.
 */
using System;
using PrileDex.Components;
using Xunit;

namespace PrileDex.Tests
{
    /// <summary>
    /// 关闭提示的选择经 MainEventManager 传到主窗体
    /// </summary>
    public class MainEventManagerTests
    {
        [Fact]
        public void EachOnMethodCallsItsSubscribedHandlerOnce()
        {
            int toTray = 0, closeMainWindow = 0, rememberTray = 0;
            Action onToTray = () => toTray++;
            Action onCloseMainWindow = () => closeMainWindow++;
            Action onRememberTray = () => rememberTray++;
            MainEventManager.EventToTray += onToTray;
            MainEventManager.EventCloseMainWindow += onCloseMainWindow;
            MainEventManager.EventRememberTray += onRememberTray;
            try
            {
                MainEventManager.OnToTray();
                // Counts are compared as one tuple, so a stray call on another event also fails
                // here; after OnToTray only the first slot becomes 1.
                Assert.Equal((1, 0, 0), (toTray, closeMainWindow, rememberTray));
                MainEventManager.OnCloseMainWindow();
                Assert.Equal((1, 1, 0), (toTray, closeMainWindow, rememberTray));
                MainEventManager.OnRememberTray();
                Assert.Equal((1, 1, 1), (toTray, closeMainWindow, rememberTray));
            }
            finally
            {
                // The events are static and outlive this test, so handlers are removed even when
                // an assert throws.
                MainEventManager.EventToTray -= onToTray;
                MainEventManager.EventCloseMainWindow -= onCloseMainWindow;
                MainEventManager.EventRememberTray -= onRememberTray;
            }
        }

        [Fact]
        public void OnMethodsWithNothingSubscribedDoNothing()
        {
            // xUnit fails a test that throws, so this passes only if firing with no handlers added
            // here raises nothing.
            MainEventManager.OnToTray();
            MainEventManager.OnCloseMainWindow();
            MainEventManager.OnRememberTray();
        }
    }
}
