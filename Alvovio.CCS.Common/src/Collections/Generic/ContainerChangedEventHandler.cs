/*
 * Handler signature for ContainerChanged, receiving the sender and ContainerChangedEventArgs.
 */
namespace Alvovio.CCS.Common.Collections.Generic
{
    public delegate void ContainerChangedEventHandler(object sender, ContainerChangedEventArgs ea);
}
