/*
 * Contract for a bus that only publishes; T names the event class, and the payload can be any
 * object.
 */
using System.Threading.Tasks;

namespace Common.ServiceBusInterface
{
    public interface ISendOnlyMessageBus
    {
        Task PublishEvent<T>(object dtoEvent)
            where T : class;
    }
}
