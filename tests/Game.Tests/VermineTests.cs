using Godot;
using Timer = Godot.Timer;

namespace Game.Tests;

/// <summary>A creature's walk, look and breeding (MotionComponent, Vermine, ReproduceComponent), its nodes built as its scene holds them.</summary>
public sealed class VermineTests : Started
{
    private static T Add<T>(Node parent, string name, T node) where T : Node
    {
        node.Name = name;
        parent.AddChild(node);
        return node;
    }

    private static MotionComponent NewMotion(Node parent, AnimatedSprite2D sprite)
    {
        var motion = Add(parent, "MotionComponent", new MotionComponent { Speed = 5, AnimatedSprite = sprite });
        Add(motion, "RayCast2D", new RayCast2D());
        Add(motion, "Sprite2D", new Sprite2D());
        motion.FlareTimer = Add(motion, "FlareTimer", new Timer());
        return motion;
    }

    private static Vermine NewVermine(SpriteFrames frames, int id = 1)
    {
        var vermine = new Vermine { Id = id };
        var sprite = Add(vermine, "AnimatedSprite2D", new AnimatedSprite2D { SpriteFrames = frames });
        Add(vermine, "ShadowAnimatedSprite2D", new AnimatedSprite2D { SpriteFrames = new SpriteFrames() });
        Add(Add(vermine, "Area2D", new Area2D()), "CollisionShape2D", new CollisionShape2D());
        Add(Add(Add(vermine, "HealthBarComponent", new HealthBarComponent()), "Panel", new Control()), "HealthBar", new ProgressBar());
        Add(vermine, "SicknessTimer", new Timer());
        Add(vermine, "FlareTimer", new Timer());
        Add(vermine, "AnimationPlayer", new AnimationPlayer());
        Add(vermine, "HitComponentContainer", new Control());
        NewMotion(vermine, sprite);
        var reproduce = Add(vermine, "ReproduceComponent", new ReproduceComponent { ReproductionSuccessRate = 1 });
        foreach (var timer in new[] { "SterilizationTimer", "ReproductionTimer" }) Add(reproduce, timer, new Timer());
        Add(reproduce, "AnimationPlayer", new AnimationPlayer());
        Add(reproduce, "Area2D", new Area2D());
        return vermine;
    }

    private ReproduceComponent Fertile(Vermine vermine)
    {
        Tree.Root.AddChild(vermine);
        var reproduce = vermine.GetNode<ReproduceComponent>("ReproduceComponent");
        reproduce.AbleToReproduce = true;
        return reproduce;
    }

    [Fact]
    public void A_redirect_holds_while_the_free_ways_stay_the_same()
    {
        Start();
        var body = new Node2D();
        var motion = NewMotion(body, new AnimatedSprite2D { SpriteFrames = new SpriteFrames() });
        Tree.Root.AddChild(body);
        motion.SetFlare(new Vector2(10000, 0), 100); // a new pick of the way would head right, toward the flare
        motion.Redirect(Vector2.Up);
        Frames(60);
        Assert.Equal(0, body.Position.X);
        Assert.True(body.Position.Y <= -4 * 128);
    }

    [Fact]
    public void Creatures_of_one_scene_keep_their_own_sprite_frames()
    {
        Start();
        var frames = new SpriteFrames();
        var a = NewVermine(frames);
        var b = NewVermine(frames);
        b.SpriteLine = 2;
        Tree.Root.AddChild(a);
        Tree.Root.AddChild(b);
        Assert.NotSame(a.GetNode<AnimatedSprite2D>("AnimatedSprite2D").SpriteFrames, b.GetNode<AnimatedSprite2D>("AnimatedSprite2D").SpriteFrames);
    }

    [Fact]
    public void A_sterilized_creature_does_not_breed_with_a_partner_of_its_kind()
    {
        Start();
        var sterilized = NewVermine(new SpriteFrames());
        var partner = NewVermine(new SpriteFrames());
        var a = Fertile(sterilized);
        var b = Fertile(partner);
        sterilized.SetSterilized();
        a.OnArea2DEntered(b.GetNode<Area2D>("Area2D"));
        b.OnArea2DEntered(a.GetNode<Area2D>("Area2D"));
        Assert.True(a.AbleToReproduce && b.AbleToReproduce); // each breeding puts the breeder on cooldown
    }

    [Fact]
    public void A_creature_does_not_breed_with_an_area_that_is_no_creature()
    {
        Start();
        var reproduce = Fertile(NewVermine(new SpriteFrames()));
        var other = Add(Add(Tree.Root, "Block", new Node2D()), "Area2D", new Area2D());
        reproduce.OnArea2DEntered(other);
        Assert.True(reproduce.AbleToReproduce);
    }
}
