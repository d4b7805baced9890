using Godot;

namespace Game.Tests;

/// <summary>Weapons and the level's weapon manager, as far as they run without their scenes.</summary>
public class WeaponTests
{
    [Fact]
    public void A_bombe_quality_up_raises_its_damages()
    {
        var bombe = new Bombe();
        bombe.Init(0, 1);
        bombe.QualityUp();
        Assert.Equal((80, 120), (bombe.MinDamage, bombe.MaxDamage)); // 50 + 50 * 1 = 100, +-20%
    }

    [Fact]
    public void A_one_finger_drag_after_a_lifted_two_finger_drag_counts_as_a_drag()
    {
        var manager = new WeaponManager();
        manager._UnhandledInput(new InputEventScreenDrag { Index = 0 });
        manager._UnhandledInput(new InputEventScreenDrag { Index = 1 });
        manager._UnhandledInput(new InputEventScreenTouch { Index = 0 }); // both fingers lifted
        manager._UnhandledInput(new InputEventScreenTouch { Index = 1 });

        manager._UnhandledInput(new InputEventScreenDrag { Index = 0, Relative = new Vector2(10, 0) });
        Assert.True((bool)manager.Get("_wasDragging")); // the tap that ends it does not shoot
    }
}
