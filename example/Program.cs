/*
 * Connects a RabbitMQ queue to a SignalR hub: each ItemCreated received on "example-items" is
 * forwarded as SendCreateMessage(Id). It then publishes one event per command-line argument,
 * prints the hub's recorded calls, and shuts down bus, dispatcher and hub in the reverse order of
 * starting them.
 */
using System;
using System.Threading.Tasks;
using Common.ServiceBus;
using SignalrHub;

namespace Example
{
    public class ItemCreated
    {
        public Guid Id { get; set; }
    }

    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var rabbitUri = new Uri("rabbitmq://localhost/");
            var hub = new HubServer();
            var dispatcher = new SignalrDispatcher(await hub.Start(), "ItemHub");
            dispatcher.Start();
            var bus = new ReceiveOnlyMessageBus<ItemCreated>(rabbitUri, "guest", "guest", "example-items",
                message => dispatcher.SendCreateMessage(message.Id));
            await bus.StartBus();
            var sender = new SendOnlyMessageBus(rabbitUri, "guest", "guest");
            foreach (var arg in args)
                await sender.PublishEvent<ItemCreated>(new { Id = Guid.Parse(arg) });
            // Waits at most 100 × 100 ms = 10 s for the calls to arrive; with no arguments the
            // loop ends at once.
            for (var i = 0; i < 100 && hub.Calls.Count < args.Length; i++)
                await Task.Delay(100);
            foreach (var call in hub.Calls)
                Console.WriteLine(call);
            await bus.StopBus();
            dispatcher.Stop();
            await hub.Stop();
        }
    }
}
