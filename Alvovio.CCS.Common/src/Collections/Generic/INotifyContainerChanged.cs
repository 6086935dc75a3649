/*
 * Exposes a ContainerChanged event that uses ContainerChangedEventHandler.
 */
namespace Alvovio.CCS.Common.Collections.Generic
{
    public interface INotifyContainerChanged
    {
        event ContainerChangedEventHandler ContainerChanged;
    }
}
