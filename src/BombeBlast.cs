/*
 * Spreads an explosion along the tile grid in a cross and damages whatever stands on each tile it
 * reaches. The first blast is given isInit, hits its own cell and starts one chain in each
 * direction. Each link in a chain copies this node into the shared container, moves it one tile
 * on, and calls Init on the copy with one less power. All of the copies are removed together when
 * the container's parent is freed.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using VerminSlayer2.service;

public partial class BombeBlast : WeaponBase
{
    // ---- Properties ----
    public int Power {get; set; } = 3;
    private AnimatedSprite2D _animatedSprite;
    private RayCast2D _ray;
    private Node _blastContainer;
    private LevelManager _levelManager;
    private static readonly Dictionary<string, Vector2> Directions = new Dictionary<string, Vector2>(){
        {"up", Vector2.Up},
        {"down", Vector2.Down},
        {"right", Vector2.Right},
        {"left", Vector2.Left}
    };
    
    // ---- Engine methods ----
    public override void _Ready()
    {
        _animatedSprite = GetNode<AnimatedSprite2D>("AnimatedSprite") ?? throw new Exception("error no animated sprite found");
        _ray = GetNode<RayCast2D>("RayCast2D") ?? throw new Exception("Error no ray cast 2D");
        _levelManager = GetNode<LevelManager>("/root/Level") ?? throw new Exception("error LevelManager not found");
        _blastContainer = GetParent();
        _animatedSprite.Play("default");
    }
    
    // ---- Custom methods ----
    public void Init(Vector2 position, int power, int damages, bool isInit = true, string direction = ""){
        Position = position;
        
        Power = power;
        MinDamage = damages;
        MaxDamage = damages;
        
        // Damage comes before any spreading, so each tile is hit by the blast created on it.
        HitNearMobs();
        
        // the initial explosion from the bomb will loop trough all the possible directions
        if (isInit) Blast();
        
        // This propagation process is initiated by the previous bomb
        else if (!string.IsNullOrEmpty(direction)){
            _ray.TargetPosition = Directions[direction];
            // Example with power 3: the first blast makes power-2 copies one tile out. Those make
            // power-1 copies two tiles out, and those make power-0 copies three tiles out, which
            // return here. The cross therefore reaches three tiles each way unless a wall stops it
            // sooner.
            if (Power == 0 || _ray.IsColliding())return;
            Propagate(direction);
        }
    }
    
    public void Init(Vector2 position, int power, int minDamage, int maxDamage, bool isInit = true, string direction = "")
    {
        Position = position;
        Power = power;
        MinDamage = minDamage;
        MaxDamage = maxDamage;
        
        
        HitNearMobs();
        // the initial explosion from the bomb will loop trough all the possible directions
        if (isInit) Blast();
        
        // This propagation process is initiated by the previous bomb
        else if (!string.IsNullOrEmpty(direction))
        {
            _ray.TargetPosition = Directions[direction];
            if (Power == 0 || _ray.IsColliding())return;
            Propagate(direction);
        }
    }
    
    private void Blast()
    {
        foreach (var direction in Directions.Keys)
        {
            Propagate(direction);
        }
    }
    
    private void HitNearMobs()
    {
        var cell = GameManager.Instance.WorldToMap(GlobalPosition);
        var targets = _levelManager.GetIHitable(cell);
        if (targets.Count == 0)return;
        HitMobs(targets);
    }
    
    private void HitMobs(List<IHitable> targets)
    {
        foreach (var target in targets)
        {
            // Both ends of the range are included, and the roll is made for each target, so
            // targets on one tile can take different damage.
            var damages = GD.RandRange(MinDamage, MaxDamage);
            target.GetHit(damages, Id, DamageManager.DamageType.Explosive);
        }
    }
    
    private void Propagate(string nextDirection)
    {
        var dir = Directions[nextDirection];
        // The ray points one tile ahead and is updated right away, so the wall check uses this
        // position.
        _ray.TargetPosition = dir*GameManager.TileSize;
        _ray.ForceRaycastUpdate();
        
        if (!_ray.IsColliding()){
            var blast = (BombeBlast)Duplicate(15);
            // The copy is added before Init is called because Init needs _ray and _levelManager,
            // which _Ready fills in when the copy enters the tree. The copy's container is this
            // same parent.
            _blastContainer.AddChild(blast);
            blast.Init(Position + dir * GameManager.TileSize, Power - 1, MinDamage, MaxDamage, false, nextDirection);
        }
    }
    
    private void OnAnimatedSpriteAnimationFinished()
    {
        // Frees the node above the blast container, which removes the container and every blast
        // copied into it.
        GetParent().GetParent().QueueFree();
    }
    
    // ---- Inherited methods ----
    public override string GetTextData()
    {
        // For example "power: 3, damages: 5-8".
        return $"power: {Power}, damages: {MinDamage}-{MaxDamage}";
    }
}
