using System;
using System.Threading.Tasks;
using Ixbeza.App.Utilities;
using Xunit;

namespace FenriRix.Tests
{
    public class AppBaseTests
    {
        [Fact]
        public async Task ASecondInstanceHandsItsArgumentToTheFirstOverIpc()
        {
            var guid = Guid.NewGuid();
            var first = new IpcManager(guid);
            var received = new TaskCompletionSource<string>();
            first.RecievedMessage += (s, m) => received.TrySetResult(m);
            first.Initialize();

            Assert.True(new IpcManager(guid).Send("project.dwz"));
            Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(5000)));
            Assert.Equal("project.dwz", await received.Task);
            first.Exit();
        }

        [Fact]
        public async Task SendGivesUpWhenNoFirstInstanceListens()
        {
            var send = Task.Run(() => new IpcManager(Guid.NewGuid()).Send("project.dwz"));
            Assert.Same(send, await Task.WhenAny(send, Task.Delay(10000)));
            Assert.False(await send);
        }
    }
}
