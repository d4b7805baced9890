using Godot;
using System;
using System.Collections.Generic;
using VerminSlayer2.service;

// ReSharper disable once CheckNamespace
public abstract partial class WeaponBase : Node2D
{
    public abstract string GetTextData();
    
    public virtual DamageManager.DamageType DamageType { get; set; } = DamageManager.DamageType.Neutral;
    
    // 기본 속성들
    public int Id {get; set;} = 0;
    public int Level { get; private set; } = 0; // 외부에서 읽기만 가능
    public int Quality { get; private set; } = 0; // 외부에서 읽기만 가능
    public string WeaponName { get; set; } = "";
    public string Description { get; set; } = "";
    public int PreviewSpriteFrame { get; set; } = 0; // UI, 상점에서 사용될 프레임
    
    // 장비 관련 속성들
    public int Ammo { get; set; } = 0; // 탄약 수
    public float Cooldown { get; set; } = 5.0f; // 쿨타임
    public Dictionary<int, Dictionary<string, int>> Stats { get; private set; } = new();
    
    // 무기 능력치
    public int MinDamage { get; set; } = 0;
    public int MaxDamage { get; set; } = 0;
    
    protected void SetStat(int statType, int value)
    {
        if (Stats.ContainsKey(statType))
        {
            // The whole inner dictionary is replaced, so any keys other than "_level" are dropped.
            Stats[statType] = new Dictionary<string, int>
            {
                { "_level", value }
            };
        }
        else
        {
            Stats[statType] = new Dictionary<string, int>
            {
                { "_level", value }
            };
        }
    }
    protected void SetStat(VSConstManager.WeaponStat weaponStat, int value) => SetStat((int)weaponStat, value);

    /// <summary>
    /// This returns the live dictionary, so changes made by callers alter the weapon's stats.
    /// </summary>
    public Dictionary<int, Dictionary<string, int>> GetStats()=> Stats;
    
    

    // 무기 히트 처리 (무기를 구현하는 클래스에서 필요하면 오버라이드)
    public virtual void Hit(IHitable target)
    {
        // 기본 히트 로직 (기본 데미지 판정만 수행)
        var dmg = GD.RandRange(MinDamage, MaxDamage);
        target.GetHit(dmg, Id, DamageType);
    }
    
   
    // 무기 초기화 메서드
    public virtual void Init(int quality, int level, string weaponName = "", string description = "", int previewSpriteFrame = 0)
    {
        Level = level;
        Quality = quality;
        WeaponName = weaponName;
        Description = description;
        PreviewSpriteFrame = previewSpriteFrame;
        // 기본 탄약은 0
        Ammo = 0;
        Cooldown = 5.0f;
        // This is a new dictionary, so any reference taken earlier through GetStats no longer
        // reflects this weapon.
        Stats = new Dictionary<int, Dictionary<string, int>>();
        
        MinDamage = 0;
        MaxDamage = 0;
    }
    
    // 무기 업그레이드 메서드
    public virtual void LevelUp()
    {
        Level++;
    }
    
    // 무기 품질 향상 메서드
    public virtual void QualityUp()
    {
        Quality++;
    }
    
    // 무기 스모크 이펙트 생성
    protected void SpawnSmokeEffect()
    {
        // A missing preloaded smoke scene throws instead of skipping the effect, so Destroy never
        // reaches QueueFree in that case.
        var smokeScene = GameManager.Instance.GetPreloadedScene("res://entity/neutral/smoke.tscn");
        if (smokeScene == null)
        {
            throw new Exception("Error: Smoke scene not found");
        }
            
        var smokeInstance = smokeScene.Instantiate<Node2D>();
        if (smokeInstance != null)
        {
            // Player의 부모에 Smoke를 추가하여 독립적으로 관리되도록 함
            if (GetParent() is Node2D parent2D)
            {
                // Player의 위치를 그대로 사용
                smokeInstance.Position = Position;
                // The smoke goes under the parent, not this node, so freeing the weapon does not
                // take the effect with it.
                parent2D.AddChild(smokeInstance);
            }
            else
            {
                // 부모가 Node2D가 아닌 경우 현재 씬에 추가
                smokeInstance.GlobalPosition = GlobalPosition;
                GetTree().CurrentScene.AddChild(smokeInstance);
            }
        }
    }

    
    // 무기 제거 시 스모크 이펙트 생성
    public virtual void Destroy()
    {
        // The smoke is spawned before QueueFree, which only deletes the node at the end of the
        // frame, so its parent and position can still be read.
        SpawnSmokeEffect();
        QueueFree();
    }
}
