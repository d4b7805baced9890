/*
 * Shows level indicators up to the player's level and hides the rest.
 */
using Godot;

public partial class LevelButtonContainer : Node2D {

	public override void _Ready() {
		int counter = 0;

		foreach (Node node in GetChildren()) {
			if (node is LevelIndicator levelIndicator) {
				if (counter <= PlayerInfoManager.Instance.Level) {
					levelIndicator.Show();
					// A level without saved data shows as unfinished with zero stars.
					levelIndicator.Init(PlayerInfoManager.Instance.LevelsData.Find(x => x.LevelId == levelIndicator.LevelId)?.IsFinished ?? false,
						PlayerInfoManager.Instance.LevelsData.Find(x => x.LevelId == levelIndicator.LevelId)?.StarsEarned ?? 0);
				} else levelIndicator.Hide();
			}
			// Every child advances the counter, not only indicators.
			counter++;
		}
	}

}
