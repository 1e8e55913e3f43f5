using System;

namespace EnigmaticThunder.Util
{
    /// <summary>
    /// This attribute can be used to prevent the NetworkModManifestManager Harmony postfix
    /// from registering networked methods on a method with a [Server/Client]RPC attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ManualNetworkRegistrationAttribute : Attribute
    {
    }
}
namespace R2API.Utils
{
    /// <summary>
    /// This attribute can be used to prevent the NetworkModManifestManager Harmony postfix
    /// from registering networked methods on a method with a [Server/Client]RPC attribute.
    /// </summary>
    /// <remarks>
    /// These methods must be manually registered with NetworkingAPI using the RegisterMessageType
    /// generic method.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ManualNetworkRegistrationAttribute : Attribute
    {
    }
}
