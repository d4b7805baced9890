using Godot;

public partial class LevelButtonContainer : Node2D {

	public override void _Ready() {
		int counter = 0;

		// counter counts every child, so only indicators at position Level or lower are shown.
		foreach (Node node in GetChildren()) {
			if (node is LevelIndicator p) {
				if (counter <= PlayerInfoManager.Instance.Level) {
					p.Show();
					// Levels with no saved entry show as unfinished with zero stars.
					p.Init(PlayerInfoManager.Instance.LevelsData.Find(x => x.LevelId == p.LevelId)?.IsFinished ?? false,
						PlayerInfoManager.Instance.LevelsData.Find(x => x.LevelId == p.LevelId)?.StarsEarned ?? 0);
				} else p.Hide();
			}
			counter++;
		}
	}

}
