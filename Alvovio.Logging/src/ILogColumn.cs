/*
 * A named, sized log column whose text a render delegate builds from one message.
 */
namespace Alvovio.Logging
{
    public delegate string LogColumnRenderMethod(ILogColumn column, ILogMessage message);

    public interface ILogColumn
    {
        string Name
        {
            get;
            set;
        }

        int Width
        {
            get;
            set;
        }

        LogColumnRenderMethod Renderer
        {
            get;
            set;
        }
    }
}
