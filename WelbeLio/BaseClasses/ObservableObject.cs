namespace WelbeLio.BaseClasses
{
    /// <summary>
    /// Base of bindable model objects: the same change notification as the view models.
    /// </summary>
    public abstract class ObservableObject : BaseViewModel
    {
    }
}
