/*
 * Read-only facts about the running build: platform, store, version, development and master-client
 * flags, battle validation, device id, product name and server URLs.
 */
using System;

/// <summary>
/// Доступ к некоторым насторойкам данного запуска.
/// </summary>
public interface IRuntimeSettings
{
    Platform Platform { get; }
    AppStore AppStore { get; }

    Version AppVersion { get; }

    bool IsDevelopmentBuild { get; }
    bool IsMasterClient { get; }

    bool BattleValidationEnadbled { get; }

    string DeviceId { get; }

    string ProductName { get; }

    string UpdateServerUrl { get; }
    string GameServerUrl { get; }
}
