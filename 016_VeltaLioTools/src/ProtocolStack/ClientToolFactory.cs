/*
 * Keeps a thread-safe map from module id to a creator delegate, so tool instances are built per
 * session on demand. Register stores a creator for an id, and CreateTool reads the session's
 * ModuleId, invokes the matching creator with that session, and returns null when no creator is
 * registered. Registration must precede CreateTool.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace VeltaLio.Tools.ProtocolStack
{
    /// <summary>
    /// Client tool factory that generates and returns client tool instances on demand.
    /// </summary>
    public static class ClientToolFactory
    {
        private static ConcurrentDictionary<ushort, Func<IClientToolManager, IClientTool>> registry;

        static ClientToolFactory()
        {
            registry = new ConcurrentDictionary<ushort, Func<IClientToolManager, IClientTool>>();
        }

        public static void Register(ushort moduleId, Func<IClientToolManager, IClientTool> creator)
        {
            // Registering an id twice replaces the earlier creator, so the last registration wins.
            registry.AddOrUpdate(moduleId, creator, (i, c) => { return creator; });
        }

        public static bool IsToolRegistered(ushort moduleId)
        {
            return registry.ContainsKey(moduleId);
        }

        public static IEnumerable<ushort> GetRegisteredTools()
        {
            return registry.Keys;
        }

        internal static IClientTool CreateTool(IClientToolManager sessionObj)
        {
            if (registry.ContainsKey(sessionObj.ModuleId))
                return registry[sessionObj.ModuleId].Invoke(sessionObj);
            return null;
        }

    }
}
