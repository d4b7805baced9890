using Godot;

public partial class Main : Node2D
{
}
