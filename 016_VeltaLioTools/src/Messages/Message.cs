/*
 * Maps classes marked with a module id and class id to message types and builds them by reflection
 * over an assembly. Both CreateBearerMessage overloads pick a base type from the message kind
 * (request, response, otherwise post), scan the assembly for types assignable to it, and take the
 * first whose attribute matches both ids. The byte-array overload reads the kind and class id from
 * the header, then lets the new instance parse the data. Failures are logged and return null.
 */
using System;
using System.Linq;
using System.Reflection;
using VeltaLio.Diagnostics;

namespace VeltaLio.Tools.Messages
{
    /// <summary>
    /// AllowMultiple is false, so a class carries at most one id pair.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BearerMessageAttribute : Attribute
    {
        public BearerMessageAttribute(ushort moduleId, byte classId)
        {
            this.ModuleId = moduleId;
            this.Id = classId;
        }

        public ushort ModuleId { get; private set; }

        public Byte Id { get; private set; }
    }

    public static class BearerMessageAttributeExtensions
    {
        public static BearerMessage CreateBearerMessage(this Assembly assembly, ushort moduleId, byte classId, BearerMsgType msgType)
        {
            if (assembly == null)
            {
                return null;
            }

            try
            {
                // The attribute is read with inherit set to false, so a subclass matches only
                // through its own attribute, not one on a base class.
                var type = assembly.GetTypes()
                    .Where(t => (msgType == BearerMsgType.REQUEST ? typeof(BearerRequestMessage) : msgType == BearerMsgType.RESPONSE ? typeof(BearerResponseMessage) : typeof(BearerPostMessage)).IsAssignableFrom(t))
                    .FirstOrDefault(t => t.GetTypeInfo().GetCustomAttribute<BearerMessageAttribute>(false) is BearerMessageAttribute m && m.ModuleId == moduleId && m.Id == classId);
                if (type != null)
                {
                    // Passing true lets a non-public parameterless constructor be used.
                    return Activator.CreateInstance(type, true) as BearerMessage;
                }

                Logger.Log("BearerMessageAttributeExtensions.Create type not found for class-id " + classId + " and module-id" + moduleId + " in assembly " + assembly.FullName, "ERROR");
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(BearerMessageAttribute), nameof(CreateBearerMessage), ex);
            }

            return null;
        }

        public static BearerMessage CreateBearerMessage(this Assembly assembly, ushort moduleId, byte[] data)
        {
            // Inputs shorter than the four header bytes return null without logging.
            if (assembly == null || data == null || data.Length < 4)
            {
                return null;
            }

            var msgType = (BearerMsgType)data[2];

            try
            {
                // For data {a, b, kind, 7}, the lookup uses class id 7 with the caller's module
                // id.
                var classId = data[3];
                var type = assembly.GetTypes()
                    .Where(t => (msgType == BearerMsgType.REQUEST ? typeof(BearerRequestMessage) : msgType == BearerMsgType.RESPONSE ? typeof(BearerResponseMessage) : typeof(BearerPostMessage)).IsAssignableFrom(t))
                    .FirstOrDefault(t => t.GetTypeInfo().GetCustomAttribute<BearerMessageAttribute>(false) is BearerMessageAttribute m && m.ModuleId == moduleId && m.Id == classId);
                if (type != null)
                {
                    var message = Activator.CreateInstance(type, true) as BearerMessage;
                    // Parse gets the whole array, header included; anything it throws is caught
                    // and logged below.
                    message.Parse(data);
                    return message;
                }

                Logger.Log("BearerMessageAttributeExtensions.Create type not found for class-id " + classId + " and module-id" + moduleId + " in assembly " + assembly.FullName, "ERROR");
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(BearerMessageAttribute), nameof(CreateBearerMessage), ex);
            }

            return null;
        }
    }
}
