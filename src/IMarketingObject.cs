/// <summary>
/// An interface that describes a marketing class' methods
/// </summary>
public interface IMarketingObject
{

    /// <summary>
    /// This function initializes the Marketing so it's ready to handle Events.
    /// This function should be called directly after the marketing has been registered
    /// </summary>
     void Initialize();


    /// <summary>
    /// This function posts an event to the marketing service. All parameters that are necessairy for each marketing event is stored in a marketing config file.
    /// </summary>
    /// <param name="a_event">A string for the event that will be used. A list of possible events is stored in an IEntity CONST file</param>
    /// <param name="a_params">This is an array of parameters that would go with the given event. These parameters can be anything that the Service gets passed</param>
    /// <returns>True if the event was successfully sent, False otherwise</returns>
    bool PostEvent(string a_event, params object[] a_params);
}
