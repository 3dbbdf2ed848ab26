/*
 * Declares saving a MAUI FileBase, flagged as image or not, returning a string.
 */
using Microsoft.Maui.Storage;

namespace Presentaion.MAUI.Services.Interfaces;
public interface IMediaFileService
{
    string SaveToGallery(FileBase file, bool isImage);
}
