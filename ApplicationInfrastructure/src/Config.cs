/*
 * Process settings handed to Bootstrapper.Initialize, which fills the current account's name,
 * password and id and stores the object in XSetting.Config.
 */
using Application.Helpers;

namespace Application
{
    public class Config
    {
        public UIType CurrentUI { get; set; }
        public string UserAgent { get; set; }
        public string DeviceName { get; set; }
        public string CurrentAccount { get; set; }
        public string CurrentPassword { get; set; }
        public int CurrentId { get; set; }
    }
}
