/*
 * An empty service class that carries only the attribute and two service interfaces.
 */
using Application.Core;
using Application.Interfaces;

namespace Common.Services
{
    [Autofac(true)]
    public class TheaterService : ITheaterService, IService
    {
    }
}
