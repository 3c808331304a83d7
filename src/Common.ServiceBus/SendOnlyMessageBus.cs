/*
 * Publishes JSON messages to RabbitMQ through a MassTransit bus that has no receive endpoints and
 * is started in the constructor, so it can publish as soon as it exists.
 */
using System;
using System.Threading.Tasks;
using Common.ServiceBusInterface;
using MassTransit;

namespace Common.ServiceBus
{
    public class SendOnlyMessageBus : ISendOnlyMessageBus
    {
        private readonly IBusControl _bus;

        public SendOnlyMessageBus(Uri rabbitUri, string userName, string passWord)
        {
            _bus = MassTransit.Bus.Factory.CreateUsingRabbitMq(sb =>
            {
                sb.Host(rabbitUri, h =>
                {
                    h.Username(userName);
                    h.Password(passWord);
                });

                sb.UseJsonSerializer();
            });
            _bus.Start();
        }

        public async Task PublishEvent<T>(object dtoEvent)
            where T : class
        {
            // dtoEvent is published as message type T; this overload builds the T message from the
            // object's values, so it need not be a T instance.
            await _bus.Publish<T>(dtoEvent);
        }
    }
}
