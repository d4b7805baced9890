/*
 * Shows the player's research coin count from PlayerInfoManager in a label, set in _Ready and
 * refreshed whenever UpdateResearchCoins is called.
 */
using Godot;
using System;

public partial class SearchCoinsPanel : Panel
{
    private Label _label;

    public override void _Ready()
    {
        _label = GetNode<Label>("SearchCoinCountLabel") ?? throw new NullReferenceException("SearchCoinCountLabel not found at 'SearchCoinCountLabel'");
        UpdateResearchCoins();
    }

    public void UpdateResearchCoins()
    {
        _label.Text = PlayerInfoManager.Instance.ResearchCoins.ToString();
    }
}
