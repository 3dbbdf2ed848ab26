using Common.Interfaces;

namespace Common.Services {

    public partial class BasicService : IBasicService, Application.Interfaces.IService {
    }
}
