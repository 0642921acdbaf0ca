/*
 * Data holder for one user returned by a search, carrying identity, avatar, rank, online status,
 * relationship and activity text; every property is required at construction and init-only
 * afterwards.
 */
namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.Ping;

using NorlaRix.Common.Enums.Online;
using NorlaRix.Game.Enums;

public class SearchUser
{
    public required long ID { get; init; }
    public required string Username { get; init; }
    public required string Avatar { get; init; }
    public required UserRank Rank { get; init; }
    public required UserStatus Status { get; init; }
    public required UserRelationship Relationship { get; init; }
    public required string Activity { get; init; }
    public required string Details { get; init; }
}
