/*
 * Contract for a bus that only consumes messages and is started and stopped asynchronously.
 */
using System.Threading.Tasks;

namespace Common.ServiceBusInterface
{
    public interface IReceiveOnlyMessageBus
    {
        Task StartBus();

        Task StopBus();
    }
}
