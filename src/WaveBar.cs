/*
 * Shows wave progress as "index/total" in a child label, which is found once when the node becomes
 * ready.
 */
using Godot;
using System;

public partial class WaveBar : TextureRect
{
	private Label waveNumberLabel;

	public override void _Ready()
	{
		waveNumberLabel = GetNode<Label>("WaveNumberLabel");

		if (waveNumberLabel == null)
		{
			throw new Exception("WaveNumberLabel node not found");
		}
	}

	/// <summary>
	/// Needs _Ready to have run first; for example, (3, 10) displays "3/10".
	/// </summary>
	public void UpdateWaveLabel(int waveIndex, int totalWave)
	{
		waveNumberLabel.Text = $"{waveIndex}/{totalWave}";
	}
}
