/*
 * Listens on one RabbitMQ queue through MassTransit and passes each received message, read as JSON
 * into the generic type, to an async callback. The constructor only configures the bus; consuming
 * begins after StartBus.
 */
using System;
using System.Threading.Tasks;
using Common.ServiceBusInterface;
using MassTransit;

namespace Common.ServiceBus
{
    public class ReceiveOnlyMessageBus<TCommandOrEvent> : IReceiveOnlyMessageBus
        where TCommandOrEvent : class
    {
        private readonly IBusControl _bus;

        /// <summary>
        /// Set only by StartBus and used by StopBus, so StartBus must run first.
        /// </summary>
        private BusHandle _busHandle;

        public ReceiveOnlyMessageBus(Uri rabbitUri, string userName, string passWord, string queueName,
            Func<TCommandOrEvent, Task> callbackFunc)
        {
            _bus = MassTransit.Bus.Factory.CreateUsingRabbitMq(sb =>
            {
                sb.Host(rabbitUri, h =>
                {
                    h.Username(userName);
                    h.Password(passWord);
                });

                sb.UseJsonSerializer();

                sb.ReceiveEndpoint(queueName, e =>
                {
                    // The callback is awaited before the handler completes for that message.
                    e.Handler<TCommandOrEvent>(async context => { await callbackFunc.Invoke(context.Message); });
                });
            });
        }

        public async Task StartBus()
        {
            _busHandle = await _bus.StartAsync();
        }

        public async Task StopBus()
        {
            await _busHandle.StopAsync();
        }
    }
}
