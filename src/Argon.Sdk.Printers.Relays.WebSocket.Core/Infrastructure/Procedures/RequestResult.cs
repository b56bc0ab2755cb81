/*
 * Represents a request outcome as either a success or an error. The generic form stores one side,
 * and each accessor throws when read on the wrong side.
 */
using System.Text.Json.Serialization;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Procedures;

public class RequestResult
{
    public bool IsSuccess { get; protected init; }

    /// <summary>
    /// Excluded from JSON. The constructors shown set it to false, and only internal initializers
    /// can change it.
    /// </summary>
    [JsonIgnore]
    public bool CloseConnection { get; internal init; }
}

public class RequestResult<TResult> : RequestResult
{
    private readonly TResult? _result;
    private readonly RequestError? _error;

    /// <summary>
    /// On success this returns the stored value even if it is null.
    /// </summary>
    public TResult Result => IsSuccess
        ? _result!
        : throw new InvalidOperationException("Result is not set. Ensure IsSuccess is true before accessing Result.");

    /// <summary>
    /// Both a failed state and a non-null error are required, so a result built from a null error
    /// throws here.
    /// </summary>
    public RequestError Error => _error is not null && !IsSuccess
        ? _error
        : throw new InvalidOperationException("Error is not set. Ensure IsSuccess is false before accessing Error.");

    public RequestResult(TResult result)
    {
        _result = result;

        IsSuccess = true;
        CloseConnection = false;
    }

    public RequestResult(RequestError error)
    {
        _error = error;

        IsSuccess = false;
        CloseConnection = false;
    }

    /// <summary>
    /// These conversions let a method return either a plain TResult or a RequestError as its
    /// result.
    /// </summary>
    public static implicit operator RequestResult<TResult>(TResult result) => new(result);
    public static implicit operator RequestResult<TResult>(RequestError error) => new(error);
}
