/*
 * Contract consisting of one parameterless InitializeComponent call.
 */
namespace Alvovio.CCS.Common.ComponentInitialization
{
    public interface IComponentInitializationAgent
    {
        void InitializeComponent();
    }
}
