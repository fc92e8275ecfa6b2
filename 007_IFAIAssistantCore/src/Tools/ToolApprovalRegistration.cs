using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IF.AI.Assistant.Abstractions.Tools;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Core.Tools;

/// <summary>
/// DI helpers for <see cref="ToolApprovalManager"/>, so that applications resolve the approval
/// manager from the container instead of constructing it by hand.
/// </summary>
public static class ToolApprovalRegistration
{
    // Warn once per process, not once per manager: a host that resolves the runtime again would
    // otherwise repeat the warning.
    private static int _ungatedWarned;

    /// <summary>
    /// Registers a <see cref="ToolApprovalManager"/> over a presenter, wrapping it in a
    /// <see cref="PresenterBackedOperationApproval"/> unless an operation-approval service is already
    /// registered. Registers both <see cref="IApprovalPresenter"/> and <see cref="IOperationApproval"/>.
    /// Call once at host startup before constructing the runtime.
    /// </summary>
    /// <param name="services">The service collection to register into.</param>
    /// <param name="presenter">The application's approval presenter.</param>
    /// <param name="policyOverrides">
    /// Optional per-tool policy overrides. Apart from <see cref="ToolApprovalPolicy.AutoDeny"/>, an
    /// override is ignored for calls from an agent loop or a workflow.
    /// </param>
    /// <returns>The same service collection, for chaining.</returns>
    public static IServiceCollection AddToolApproval(
        this IServiceCollection services,
        IApprovalPresenter presenter,
        Dictionary<string, ToolApprovalPolicy>? policyOverrides = null)
    {
        if (services is null)
        {
            throw new ArgumentNullException(nameof(services));
        }

        if (presenter is null)
        {
            throw new ArgumentNullException(nameof(presenter));
        }

        // TryAdd means an earlier registration of the presenter or approval service wins. In that
        // case the presenter passed here may never be used.
        services.TryAddSingleton(presenter);
        // The factory runs only if no IOperationApproval was registered before, so a
        // caller-supplied approval service takes priority over the presenter.
        services.TryAddSingleton<IOperationApproval>(_ => new PresenterBackedOperationApproval(presenter));

        return AddToolApprovalCore(services, policyOverrides);
    }

    /// <summary>
    /// Registers a <see cref="ToolApprovalManager"/> over a caller-supplied
    /// <see cref="IOperationApproval"/>. Call once at host startup.
    /// </summary>
    /// <param name="services">The service collection to register into.</param>
    /// <param name="approval">The application's operation-approval service.</param>
    /// <param name="policyOverrides">Optional per-tool policy overrides.</param>
    /// <returns>The same service collection, for chaining.</returns>
    public static IServiceCollection AddToolApproval(
        this IServiceCollection services,
        IOperationApproval approval,
        Dictionary<string, ToolApprovalPolicy>? policyOverrides = null)
    {
        if (services is null)
        {
            throw new ArgumentNullException(nameof(services));
        }

        if (approval is null)
        {
            throw new ArgumentNullException(nameof(approval));
        }

        services.TryAddSingleton(approval);

        return AddToolApprovalCore(services, policyOverrides);
    }

    /// <summary>
    /// Registers a <see cref="ToolApprovalManager"/> that finds the <see cref="IOperationApproval"/> (or,
    /// failing that, the <see cref="IApprovalPresenter"/>) already registered in the container. Call this
    /// after registering one of those two.
    /// </summary>
    /// <param name="services">The service collection to register into.</param>
    /// <param name="policyOverrides">Optional per-tool policy overrides.</param>
    /// <returns>The same service collection, for chaining.</returns>
    public static IServiceCollection AddToolApproval(
        this IServiceCollection services,
        Dictionary<string, ToolApprovalPolicy>? policyOverrides = null)
    {
        if (services is null)
        {
            throw new ArgumentNullException(nameof(services));
        }

        return AddToolApprovalCore(services, policyOverrides);
    }

    /// <summary>
    /// The single place <see cref="ToolApprovalManager"/> is constructed, so it can never be built
    /// without an approval service.
    /// </summary>
    private static IServiceCollection AddToolApprovalCore(
        this IServiceCollection services,
        Dictionary<string, ToolApprovalPolicy>? policyOverrides)
    {
        // TryAdd means only the first AddToolApproval call decides the overrides; later calls,
        // even with different overrides, change nothing. The dictionary is captured by reference
        // and copied only when the singleton is first resolved.
        services.TryAddSingleton(sp => new ToolApprovalManager(ResolveApproval(sp), policyOverrides));
        return services;
    }

    private static IOperationApproval ResolveApproval(IServiceProvider sp)
    {
        // IOperationApproval is tried first. A presenter is wrapped only when no approval service
        // exists, which matches the order in the presenter overload.
        var approval = sp.GetService<IOperationApproval>();
        if (approval is not null)
        {
            return approval;
        }

        var presenter = sp.GetService<IApprovalPresenter>();
        if (presenter is not null)
        {
            return new PresenterBackedOperationApproval(presenter);
        }

        throw new InvalidOperationException(
            "AddToolApproval() was called but neither IOperationApproval nor IApprovalPresenter is " +
            "registered, so there is nothing to ask. Register one of them, or pass the presenter directly: " +
            "services.AddToolApproval(myPresenter).");
    }

    /// <summary>
    /// Logs, once per process, that no tool approval is registered and which high-risk tools will
    /// therefore run without asking. Does nothing when no logger factory is registered.
    /// </summary>
    internal static void WarnUngatedOnce(IServiceProvider sp)
    {
        // Exchange returns the previous value, so exactly one caller sees 0 and logs, even with
        // concurrent callers. The latch is set before the logger lookup, so if no logger is
        // registered the warning is lost for the whole process.
        if (Interlocked.Exchange(ref _ungatedWarned, 1) == 1)
        {
            return;
        }

        var logger = sp.GetService<ILoggerFactory>()?.CreateLogger("IF.AI.Assistant.ToolApproval");
        logger?.LogWarning(
            "No tool approval is registered, so every tool runs without asking, including the ones the " +
            "library classifies as High risk: {HighRiskTools}, and any tool it does not recognise. Call " +
            "services.AddToolApproval() with an IApprovalPresenter to have the user approve them.",
            string.Join(", ", ToolApprovalManager.HighRiskToolNames));
    }

    /// <summary>
    /// Resets the once-per-process warning latch, for tests.
    /// </summary>
    internal static void ResetUngatedWarningForTests()
    {
        Interlocked.Exchange(ref _ungatedWarned, 0);
    }

    /// <summary>
    /// Resolves the registered <see cref="ToolApprovalManager"/>. Returns null only when no approval
    /// service is registered at all - a genuinely ungated host, which <see cref="WarnUngatedOnce"/>
    /// reports. Throws when an approval service IS registered but the manager is not: that is the
    /// missing-manager fault whose effect is that no tool call is ever approved or denied.
    /// </summary>
    internal static ToolApprovalManager? RequireApprovalManagerIfIntended(IServiceProvider sp)
    {
        // A registered manager is returned without checking for an approval service;
        // ResolveApproval has already enforced that one exists.
        var manager = sp.GetService<ToolApprovalManager>();
        if (manager is not null)
        {
            return manager;
        }

        // IOperationApproval is checked before IApprovalPresenter. The result is used only to name
        // the registered service in the message.
        var present = sp.GetService<IOperationApproval>() is not null
            ? nameof(IOperationApproval)
            : sp.GetService<IApprovalPresenter>() is not null
                ? nameof(IApprovalPresenter)
                : null;

        // With neither service registered, the host is treated as deliberately ungated. Null tells
        // the caller to run tools without a gate.
        if (present is null)
        {
            WarnUngatedOnce(sp);
            return null;
        }

        // An approval service registered without the manager is treated as miswiring rather than
        // as an ungated host, so startup fails instead of silently running tools unapproved.
        throw new InvalidOperationException(
            present + " is registered but ToolApprovalManager is not, so no tool call will ever be " +
            "approved or denied — every tool, including the High-risk mutating ones, would run unguarded " +
            "while the host appears to be gated. This is BUG 3371 / SP-069 DEC-3. Fix the wiring with " +
            "services.AddToolApproval(), which registers the manager around your " + present + ". If you " +
            "meant to run ungated, remove the " + present + " registration.");
    }
}
