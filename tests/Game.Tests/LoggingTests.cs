/*
 * Checks how LogModule messages reach the handlers subscribed to Logger.OnLogEvent. TestModule is
 * the module whose shared Instance carries the Enabled flag and the LogLevels mask that filter its
 * messages. Collect subscribes a handler only while its body runs and returns the events in the
 * order they arrived. The tests cover the "[TestModule] " prefix and levels, masking and
 * disabling, a handler that logs from inside itself, a handler that unsubscribes during dispatch,
 * messages sent from another thread, and Unity's own log and unhandled exceptions. The settings on
 * TestModule.Instance are shared between tests, so the tests that change them put them back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The class name is what shows up as the "[TestModule]" prefix on its messages.
    /// </summary>
    public class TestModule : LogModuleConfig<TestModule>
    {
    }

    public class LoggingTests
    {
        private static List<LogEvent> Collect(Action body)
        {
            var events = new List<LogEvent>();
            // The delegate receives the event by ref, so adding it to the list stores a copy.
            Logger.OnLogEventDelegate handler = (ref LogEvent e) => events.Add(e);
            Logger.OnLogEvent += handler;
            try
            {
                body();
            }
            finally
            {
                // Unsubscribing in finally keeps a throwing body from leaving this handler
                // attached to later tests.
                Logger.OnLogEvent -= handler;
            }
            return events;
        }

        [Fact]
        public void ModuleMessagesReachHandlersWithPrefixAndLevel_OrAreDropped()
        {
            MainThread.Run(() =>
            {
                TestModule.Instance.Enabled = true;
                TestModule.Instance.LogLevels = LogLevel.Error | LogLevel.Warning | LogLevel.Info | LogLevel.Debug;
                var events = Collect(() =>
                {
                    LogModule<TestModule>.e("failed {0}", 1);
                    LogModule<TestModule>.w("careful");
                    LogModule<TestModule>.i(42);
                    // A message with no arguments keeps its braces, so it is not treated as a
                    // format string.
                    LogModule<TestModule>.d("{braces} stay");
                });
                Assert.Equal(new[] { "[TestModule] failed 1", "[TestModule] careful", "[TestModule] 42", "[TestModule] {braces} stay" },
                    events.ConvertAll(e => e.message));
                Assert.Equal(new[] { LogLevel.Error, LogLevel.Warning, LogLevel.Info, LogLevel.Debug }, events.ConvertAll(e => e.logLevel));
                Assert.All(events, e => Assert.Same(TestModule.Instance, e.logModuleConfig));

                TestModule.Instance.LogLevels = LogLevel.Error;
                // Under an Error-only mask, the warning is dropped and only "kept" arrives.
                Assert.Single(Collect(() =>
                {
                    LogModule<TestModule>.w("masked out");
                    LogModule<TestModule>.e("kept");
                }));

                TestModule.Instance.Enabled = false;
                Assert.Empty(Collect(() => LogModule<TestModule>.e("module disabled")));
                // Enabled and the full mask are restored because TestModule.Instance is shared by
                // the other tests.
                TestModule.Instance.Enabled = true;
                TestModule.Instance.LogLevels = LogLevel.Error | LogLevel.Warning | LogLevel.Info | LogLevel.Debug;
            });
        }

        [Fact]
        public void HandlerThatLogsAgainDoesNotReenterItself()
        {
            MainThread.Run(() =>
            {
                var seenByLogging = new List<string>();
                Logger.OnLogEventDelegate logging = (ref LogEvent e) =>
                {
                    seenByLogging.Add(e.message);
                    // Trace: "outer" reaches this handler first, and it logs "from the handler",
                    // which goes to Collect's handler but not back into this one; then "outer"
                    // carries on to Collect. That is why Collect sees the inner message first.
                    LogModule<TestModule>.i("from the handler");
                };
                Logger.OnLogEvent += logging;
                List<LogEvent> others;
                try
                {
                    others = Collect(() => LogModule<TestModule>.i("outer"));
                }
                finally
                {
                    Logger.OnLogEvent -= logging;
                }
                Assert.Equal(new[] { "[TestModule] outer" }, seenByLogging);
                Assert.Equal(new[] { "[TestModule] from the handler", "[TestModule] outer" }, others.ConvertAll(e => e.message));
            });
        }

        [Fact]
        public void HandlerThatUnsubscribesItselfDoesNotMakeTheNextOneMissTheMessage()
        {
            MainThread.Run(() =>
            {
                int onceCalls = 0;
                // Set to null first so that the lambda can refer to itself when it unsubscribes.
                Logger.OnLogEventDelegate once = null;
                once = (ref LogEvent e) =>
                {
                    onceCalls++;
                    // It removes itself during dispatch, and the handler subscribed after it still
                    // receives the same message.
                    Logger.OnLogEvent -= once;
                };
                Logger.OnLogEvent += once;
                var events = Collect(() => LogModule<TestModule>.i("first"));
                Assert.Equal(1, onceCalls);
                Assert.Equal(new[] { "[TestModule] first" }, events.ConvertAll(e => e.message));
            });
        }

        [Fact]
        public void MessageFromAnotherThreadArrivesAtTheNextFrame()
        {
            MainThread.Run(() =>
            {
                List<LogEvent> queued = null;
                var events = Collect(() =>
                {
                    LogModule<TestModule>.i("main");
                    queued = Collect(() =>
                    {
                        var worker = new Thread(() => LogModule<TestModule>.i("worker"));
                        worker.Start();
                        // Join makes sure the worker has logged before the inner Collect
                        // unsubscribes, so an empty inner list means the message was queued and
                        // not dropped.
                        worker.Join();
                    });
                    // The frame delivers the queued worker message to the outer collector, after
                    // "main".
                    EngineHost.Frame();
                });
                Assert.Empty(queued);
                Assert.Equal(new[] { "[TestModule] main", "[TestModule] worker" }, events.ConvertAll(e => e.message));
            });
        }

        [Fact]
        public void UnityLogAndUnhandledExceptionsReachHandlers()
        {
            MainThread.Run(() =>
            {
                var events = Collect(() =>
                {
                    Debug.LogWarning("from Unity");
                    // The exception is raised through the unhandled-exception event rather than
                    // thrown, so the test thread keeps running.
                    ExceptionHandling.RaiseAppDomainUnhandledExceptionEvent(new InvalidOperationException("lost"));
                });
                Assert.Equal(2, events.Count);
                Assert.Same(Logger.UnityDebugLog.Instance, events[0].logModuleConfig);
                Assert.Equal(("from Unity", LogLevel.Warning), (events[0].message, events[0].logLevel));
                Assert.Same(Logger.UnresolvedException.Instance, events[1].logModuleConfig);
                Assert.Equal(("[UnresolvedException] System.InvalidOperationException: lost", LogLevel.Exception),
                    (events[1].message, events[1].logLevel));
            });
        }
    }
}
