namespace Alvovio.CCS.Common.ComponentInitialization
{
    using System;
    using Alvovio.CCS.Common.Reflection;
    using Alvovio.CCS.Common.DataStore;

    /// <summary>
    /// Component initialization helper.
    /// </summary>
    public class ComponentInitialization
    {
        private const string _componentInitializationExceptionMessage = "Failed to load and initilialize component. See inner exception for more details.";

        /// <summary>
        /// Invokes the IComponentInitializationAgent's 'InitializeComponent' method on the specified type.
        /// </summary>
        /// <param name="componentInitializationAgentTypeName">The name of the type with a parameterless constructor that implements IComponentInitializationAgent.</param>
        public static void InvokeComponentInitializationAgent(string componentInitializationAgentTypeName)
        {
            try
            {
                IComponentInitializationAgent componentInitializationAgent = ObjectLoader<IComponentInitializationAgent>.Load(componentInitializationAgentTypeName);

                if (componentInitializationAgent != null)
                {
                    componentInitializationAgent.InitializeComponent();
                }
            }
            catch (Exception ex)
            {
                throw new ComponentInitializationException(_componentInitializationExceptionMessage, ex);
            }
        }
    }
}
