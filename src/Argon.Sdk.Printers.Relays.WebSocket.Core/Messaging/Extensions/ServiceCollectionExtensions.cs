using System.Reflection;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Abstractions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Extensions;

// ReSharper disable once InconsistentNaming
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Discovers and registers all IRequestHandler implementations from the specified assembly.
    /// For each handler type, registers all implemented IRequestHandler interfaces.
    /// </summary>
    /// <param name="services">The service collection to add handlers to.</param>
    /// <param name="assembly">The assembly to scan for handlers.</param>
    public static void AddRequestHandlers(this IServiceCollection services, Assembly assembly)
    {
        var handlerInterfaceType = typeof(IRequestHandler<,>);

        var handlerRegistrations = assembly.GetTypes()
            .Where(type => type is { IsAbstract: false, IsInterface: false })
            .SelectMany(type => type.GetInterfaces()
                .Where(i => i is { IsGenericType: true } && i.GetGenericTypeDefinition() == handlerInterfaceType)
                .Select(i => new { Service = i, Implementation = type }))
            .ToList();

        foreach (var registration in handlerRegistrations)
            services.AddTransient(registration.Service, registration.Implementation);

        services.TryAddTransient<IPrintRelayConnectionRequestHandler, RequestHandlerDispatcher>();
    }

    /// <summary>
    /// Discovers and registers all IEventHandler implementations from the specified assembly.
    /// For each handler type, registers all implemented IEventHandler interfaces.
    /// </summary>
    /// <param name="services">The service collection to add handlers to.</param>
    /// <param name="assembly">The assembly to scan for handlers.</param>
    public static void AddEventHandlers(this IServiceCollection services, Assembly assembly)
    {
        var handlerInterfaceType = typeof(IEventHandler<>);

        var handlerRegistrations = assembly.GetTypes()
            .Where(type => type is { IsAbstract: false, IsInterface: false })
            .SelectMany(type => type.GetInterfaces()
                .Where(i => i is { IsGenericType: true } && i.GetGenericTypeDefinition() == handlerInterfaceType)
                .Select(i => new { Service = i, Implementation = type }))
            .ToList();

        foreach (var registration in handlerRegistrations)
            services.AddTransient(registration.Service, registration.Implementation);

        services.TryAddTransient<IPrintRelayConnectionEventHandler, EventHandlerDispatcher>();
    }
}
