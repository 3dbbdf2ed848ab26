/*
 * A name and detail entry whose IsVisible setter raises a change notification, so bound views can
 * show or hide it.
 */
namespace Presentaion.MAUI.Models;

public class LicenseItem : BindableObject
{
    private bool _isVisible;
    public string Name { get; set; }
    public string Detail { get; set; }

    public bool IsVisible
    {
        get { return _isVisible; }
        set
        {
            _isVisible = value;
            OnPropertyChanged();
        }
    }
}
