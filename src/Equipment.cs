/*
 * Equipment screen that looks up its coin-search panel on ready; its back handler loads the main
 * map scene.
 */
using Godot;

public partial class Equipment : Node2D
{
    SearchCoinsPanel _searchCoinsPanel;

    public override void _Ready()
    {
        _searchCoinsPanel = GetNode<SearchCoinsPanel>("CanvasLayer/UI/SearchCoinPanel");
    }

    private void OnBackButtonPressed()
    {
        GetTree().ChangeSceneToFile("res://scenes/main_map.tscn");
    }
}
