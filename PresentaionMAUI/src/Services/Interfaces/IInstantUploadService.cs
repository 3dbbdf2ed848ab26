/*
 * Declares a parameterless Start and Stop pair with no return values.
 */
namespace Presentaion.MAUI.Services.Interfaces;

public interface IInstantUploadService
{
    void Start();

    void Stop();
}
