/// <summary>
/// Use this as the base class for any custom event data.
/// Examples: ParticleData, MaterialData, TextureOffsetData, DelayData
///
/// Be sure to mark all derived classes as serialized, and override the
/// Clone method.
///
/// Priority: P0
/// </summary>
[PropertyFlags(PropertyFlags.PF_INTERNAL | PropertyFlags.PF_AUTHOUR_DEFINED)]
public class EventData
{
    /// <summary>
    /// Default Constructor
    /// </summary>
    public EventData()
    {
    }

    /// <summary>
    /// Clone
    /// This method is used when you need an exact copy of an EventData object.
    /// It is highly recommended that anyone creating a derived class from
    /// EventData should override this method in that derived class.
    /// 
    /// Example:
    /// 
    /// public class FooData : EventData
    /// {
    ///     public override EventData Clone()
    ///     {
    ///         return new FooData(this);
    ///     }
    /// }
    /// </summary>
    /// <returns>A copy of this object; the base class returns null.</returns>
    public virtual EventData Clone()
    {
        // Derived classes that do not override Clone inherit this null, so a caller asking for a
        // copy must be ready to receive null rather than an object.
        return null;
    }
}
