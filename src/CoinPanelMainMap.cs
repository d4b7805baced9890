/*
 * Shows the player's coin count in its child label, read on ready and again whenever UpdateCoins
 * is called.
 */
using Godot;

public partial class CoinPanelMainMap : Panel
{
    Label _label;
    public override void _Ready()
    {
        _label = GetNode<Label>("CoinCountLabel");
        UpdateCoins();
    }

    public void UpdateCoins()
    {
        _label.Text = PlayerInfoManager.Instance.Coins.ToString();
    }
}
