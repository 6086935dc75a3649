/*
 * Generic event handler receiving the sender and ObjectEventArgs of T.
 */
namespace Alvovio.CCS.Common.Events
{
    public delegate void ObjectEventHandler<T>(object sender, ObjectEventArgs<T> ea);
}
