/*
 * Service interface with no members beyond those of IService.
 */
using Application.Interfaces;

namespace Common.Services
{
    public interface ITheaterService : IService
    {
    }
}
