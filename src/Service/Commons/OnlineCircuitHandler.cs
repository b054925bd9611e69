/*
 * Keeps OnlineState's shared count in step with one circuit. The circuit adds one when its
 * connection comes up for an authenticated user, and removes it when the connection drops or the
 * circuit closes. The _counted flag means each circuit holds at most one unit, so a repeated up
 * event, or a drop followed by a close, is not counted twice.
 */
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Server.Circuits;

namespace BrabeTia.Service.Commons;

/// <summary>
/// Tells OnlineState when the connection of a signed-in back-office circuit comes up and when it
/// goes down or the circuit closes.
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

    public override async Task OnConnectionUpAsync(Circuit circuit, CancellationToken cancellationToken)
    {
        var state = await _authenticationStateProvider.GetAuthenticationStateAsync();
        // A reconnect after a drop counts again, because Uncount cleared the flag; a circuit
        // without a signed-in user never counts.
        if (!_counted && state.User.Identity?.IsAuthenticated == true)
        {
            _counted = true;
            _onlineState.Change(1);
        }
    }

    public override Task OnConnectionDownAsync(Circuit circuit, CancellationToken cancellationToken) => Uncount();

    public override Task OnCircuitClosedAsync(Circuit circuit, CancellationToken cancellationToken) => Uncount();

    Task Uncount()
    {
        if (_counted)
        {
            _counted = false;
            _onlineState.Change(-1);
        }
        return Task.CompletedTask;
    }
}
