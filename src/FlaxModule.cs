using System.Collections.Generic;

namespace FlaxClient
{
    /// <summary>
    /// Launcher service that can be initialized and ran.
    /// </summary>
    public abstract class FlaxModule 
    {
        /// <summary>
        /// The list of launcher modules to use (register before app start).
        /// </summary>
        public static List<FlaxModule> Modules = new List<FlaxModule>(16);

        /// <summary>
        /// Registers the specified module.
        /// </summary>
        /// <param name="module">Module to use.</param>
        public static void Register(FlaxModule module)
        {
            // There is no duplicate check. A module registered twice gets OnStart and OnExit
            // twice. Program.Main calls modules in list order for both start and exit.
            Modules.Add(module);
        }

        /// <summary>
        /// Unregisters the specified module.
        /// </summary>
        /// <param name="module">Module to unregister.</param>
        public static void Unregister(FlaxModule module)
        {
            // Removes only the first occurrence, and does nothing if the module is absent.
            Modules.Remove(module);
        }

        /// <summary>
        /// Called when module should be used.
        /// </summary>
        public virtual void OnStart()
        {
        }

        /// <summary>
        /// Called when module should close.
        /// </summary>
        public virtual void OnExit()
        {
        }
    }
}
