/*
 * Two xUnit tests. One publishes an event to a RabbitMQ broker on localhost and waits for the
 * ReceiveOnlyMessageBus callback to see it. The other drives a SignalrDispatcher against a local
 * HubServer and compares the calls the hub recorded.
 */
using System;
using System.Threading.Tasks;
using Common.ServiceBusInterface;
using SignalrHub;
using Xunit;

namespace Common.ServiceBus.Tests
{
    public class ItemCreated
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }

    public class ServiceBusTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own id. The receive
        /// callback filters on this id, so other messages already on the queue are ignored.
        /// </summary>
        private readonly Guid _id = Guid.NewGuid();

        [Fact]
        public async Task PublishedEventReachesTheQueueCallback()
        {
            var rabbitUri = new Uri("rabbitmq://localhost/");
            var received = new TaskCompletionSource<ItemCreated>();
            IReceiveOnlyMessageBus receiver = new ReceiveOnlyMessageBus<ItemCreated>(rabbitUri, "guest", "guest", "tests-items", message =>
            {
                if (message.Id == _id)
                    received.TrySetResult(message);
                return Task.CompletedTask;
            });
            await receiver.StartBus();
            ISendOnlyMessageBus sender = new SendOnlyMessageBus(rabbitUri, "guest", "guest");
            await sender.PublishEvent<ItemCreated>(new { Id = _id, Name = "chair" });
            // WaitAsync throws a TimeoutException after 30 s if no matching message arrives, which
            // fails the test.
            Assert.Equal("chair", (await received.Task.WaitAsync(TimeSpan.FromSeconds(30))).Name);
            await receiver.StopBus();
        }

        [Fact]
        public async Task DispatcherTellsTheHubInOrderAndReconnectsAfterStop()
        {
            var hub = new HubServer();
            var dispatcher = new SignalrDispatcher(await hub.Start(), "ItemHub");
            dispatcher.Start();
            await dispatcher.SendCreateMessage(_id);
            await dispatcher.SendUpdateMessage(_id);
            dispatcher.Stop();
            // This Delete is sent after Stop, so it only reaches the hub if the dispatcher sends
            // again after being stopped. Calls must list the three calls in the order they were
            // sent.
            await dispatcher.SendDeleteMessage(_id);
            dispatcher.Stop();
            await hub.Stop();
            Assert.Equal(new[] { $"ItemHub.Create({_id})", $"ItemHub.Update({_id})", $"ItemHub.Delete({_id})" }, hub.Calls);
        }
    }
}
