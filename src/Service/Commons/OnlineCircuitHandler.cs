using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Server.Circuits;

namespace BrabeTia.Service.Commons;

/// <summary>
/// Tells OnlineState when a signed-in back-office connection (Blazor circuit) opens and closes.
/// </summary>
public class OnlineCircuitHandler : CircuitHandler
{
    readonly OnlineState _onlineState;
    readonly AuthenticationStateProvider _authenticationStateProvider;
    bool _counted;

    public OnlineCircuitHandler(OnlineState onlineState, AuthenticationStateProvider authenticationStateProvider)
    {
        _onlineState = onlineState;
        _authenticationStateProvider = authenticationStateProvider;
    }

    public override async Task OnCircuitOpenedAsync(Circuit circuit, CancellationToken cancellationToken)
    {
        var state = await _authenticationStateProvider.GetAuthenticationStateAsync();
        if (state.User.Identity?.IsAuthenticated == true)
        {
            _counted = true;
            _onlineState.Change(1);
        }
    }

    public override Task OnCircuitClosedAsync(Circuit circuit, CancellationToken cancellationToken)
    {
        if (_counted)
        {
            _counted = false;
            _onlineState.Change(-1);
        }
        return Task.CompletedTask;
    }
}
