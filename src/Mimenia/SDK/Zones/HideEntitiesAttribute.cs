using System;

namespace Mimenia.SDK.Zones
{
    /// <summary>Marks an entity behaviour that hides a zone's view until the zone opens.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HideEntitiesAttribute : Attribute
    {
    }
}
