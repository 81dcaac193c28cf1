/// <summary>
/// Whether a run is being played or has ended on the end panel.
/// </summary>
public enum GameState
{
    ingame,
    end
}
