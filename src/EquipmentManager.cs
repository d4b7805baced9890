using Godot;

/// <summary>
/// Manages equipment upgrades and their effects
/// </summary>
public partial class EquipmentManager : Node
{
    public static EquipmentManager Instance { get; private set; }

    private const float BonusPerLevel = 0.10f; // 10% per level
    /// <summary>
    /// Indexed by the current level, so five entries cover levels 0 to 4. Buying all five levels of
    /// one stat costs 30+60+120+240+480 = 930 coins.
    /// </summary>
    private static readonly int[] UpgradeCosts = { 30, 60, 120, 240, 480 }; // Cost for each level (index = current level)

    public enum UpgradeType
    {
        Defence,
        Speed,
        Zoom,
        Hp,
        Damages
    }

    public override void _Ready()
    {
        // The last node to run _Ready becomes the shared instance, and Instance is null until
        // then.
        Instance = this;
    }

    /// <summary>
    /// Try to upgrade defence
    /// </summary>
    public bool UpgradeDefence()
    {
        var equipment = PlayerInfoManager.Instance.EquipmentData;
        // The level cap of 5 matches the length of UpgradeCosts, so GetUpgradeCost below always
        // gets an index from 0 to 4.
        if (equipment.DefenceLevel >= EquipmentData.MaxLevel) return false;

        int cost = GetUpgradeCost(equipment.DefenceLevel);
        if (!TrySpendResearchCoins(cost)) return false;

        // The level is raised only after the coins are spent, and then saved at once, so a
        // purchase and its level change are stored together.
        equipment.DefenceLevel++;
        PlayerInfoManager.Instance.Save();
        GD.Print($"Defence upgraded to level {equipment.DefenceLevel}");
        return true;
    }

    /// <summary>
    /// Try to upgrade speed
    /// </summary>
    public bool UpgradeSpeed()
    {
        var equipment = PlayerInfoManager.Instance.EquipmentData;
        if (equipment.SpeedLevel >= EquipmentData.MaxLevel) return false;

        int cost = GetUpgradeCost(equipment.SpeedLevel);
        if (!TrySpendResearchCoins(cost)) return false;

        equipment.SpeedLevel++;
        PlayerInfoManager.Instance.Save();
        GD.Print($"Speed upgraded to level {equipment.SpeedLevel}");
        return true;
    }

    /// <summary>
    /// Try to upgrade zoom
    /// </summary>
    public bool UpgradeZoom()
    {
        var equipment = PlayerInfoManager.Instance.EquipmentData;
        if (equipment.ZoomLevel >= EquipmentData.MaxLevel) return false;

        int cost = GetUpgradeCost(equipment.ZoomLevel);
        if (!TrySpendResearchCoins(cost)) return false;

        equipment.ZoomLevel++;
        PlayerInfoManager.Instance.Save();
        GD.Print($"Zoom upgraded to level {equipment.ZoomLevel}");
        return true;
    }

    /// <summary>
    /// Try to upgrade HP
    /// </summary>
    public bool UpgradeHp()
    {
        var equipment = PlayerInfoManager.Instance.EquipmentData;
        if (equipment.HpLevel >= EquipmentData.MaxLevel) return false;

        int cost = GetUpgradeCost(equipment.HpLevel);
        if (!TrySpendResearchCoins(cost)) return false;

        equipment.HpLevel++;
        PlayerInfoManager.Instance.Save();
        GD.Print($"HP upgraded to level {equipment.HpLevel}");
        return true;
    }

    /// <summary>
    /// Try to upgrade damages
    /// </summary>
    public bool UpgradeDamages()
    {
        var equipment = PlayerInfoManager.Instance.EquipmentData;
        if (equipment.DamagesLevel >= EquipmentData.MaxLevel) return false;

        int cost = GetUpgradeCost(equipment.DamagesLevel);
        if (!TrySpendResearchCoins(cost)) return false;

        equipment.DamagesLevel++;
        PlayerInfoManager.Instance.Save();
        GD.Print($"Damages upgraded to level {equipment.DamagesLevel}");
        return true;
    }

    /// <summary>
    /// Get defence bonus multiplier (0.0 to 0.50)
    /// </summary>
    public float GetDefenceBonus()
    {
        // The level times 0.10 gives 0.0 to 0.50 for levels 0 to 5.
        return PlayerInfoManager.Instance.EquipmentData.DefenceLevel * BonusPerLevel;
    }

    /// <summary>
    /// Get speed bonus multiplier (0.0 to 0.50)
    /// </summary>
    public float GetSpeedBonus()
    {
        return PlayerInfoManager.Instance.EquipmentData.SpeedLevel * BonusPerLevel;
    }

    /// <summary>
    /// Get zoom bonus multiplier (0.0 to 0.50)
    /// </summary>
    public float GetZoomBonus()
    {
        return PlayerInfoManager.Instance.EquipmentData.ZoomLevel * BonusPerLevel;
    }

    /// <summary>
    /// Get HP bonus multiplier (0.0 to 0.50)
    /// </summary>
    public float GetHpBonus()
    {
        return PlayerInfoManager.Instance.EquipmentData.HpLevel * BonusPerLevel;
    }

    /// <summary>
    /// Get damages bonus multiplier (0.0 to 0.50)
    /// </summary>
    public float GetDamagesBonus()
    {
        return PlayerInfoManager.Instance.EquipmentData.DamagesLevel * BonusPerLevel;
    }

    /// <summary>
    /// Apply defence bonus to DoT damage (reduces DoT by 10% per level)
    /// </summary>
    public float ApplyDefenceBonus(float baseDotDamage)
    {
        // At the max level of 5 the bonus is 0.5, so DoT is halved, for example 10 becomes 5. The
        // factor stays positive while levels stay within 0 to 5.
        return baseDotDamage * (1f - GetDefenceBonus());
    }

    /// <summary>
    /// Apply speed bonus to attack cooldown (reduces cooldown by 10% per level)
    /// </summary>
    public float ApplySpeedBonus(float baseCooldown)
    {
        // A cooldown of 2.0 at level 3 becomes 2.0 * 0.7 = 1.4.
        return baseCooldown * (1f - GetSpeedBonus());
    }

    /// <summary>
    /// Apply zoom bonus to camera zoom (increases zoom by 10% per level)
    /// </summary>
    public float ApplyZoomBonus(float baseZoom)
    {
        // The zoom value grows, for example 1.0 at level 2 becomes 1.2.
        return baseZoom * (1f + GetZoomBonus());
    }

    /// <summary>
    /// Apply HP bonus to max HP (increases HP by 10% per level)
    /// </summary>
    public int ApplyHpBonus(int baseHp)
    {
        // The result is rounded to the nearest int, so small bases gain little, for example 4 at
        // level 1 gives 4.4, which rounds to 4. A base of 100 at level 5 gives 150.
        return Mathf.RoundToInt(baseHp * (1f + GetHpBonus()));
    }

    /// <summary>
    /// Apply damages bonus to attack damage (increases damage by 10% per level)
    /// </summary>
    public int ApplyDamagesBonus(int baseDamage)
    {
        // Rounding matches ApplyHpBonus, so for example 7 at level 3 gives 9.1, which rounds to 9.
        return Mathf.RoundToInt(baseDamage * (1f + GetDamagesBonus()));
    }

    /// <summary>
    /// Get current defence level (0-5)
    /// </summary>
    public int GetDefenceLevel() => PlayerInfoManager.Instance.EquipmentData.DefenceLevel;

    /// <summary>
    /// Get current speed level (0-5)
    /// </summary>
    public int GetSpeedLevel() => PlayerInfoManager.Instance.EquipmentData.SpeedLevel;

    /// <summary>
    /// Get current zoom level (0-5)
    /// </summary>
    public int GetZoomLevel() => PlayerInfoManager.Instance.EquipmentData.ZoomLevel;

    /// <summary>
    /// Get current HP level (0-5)
    /// </summary>
    public int GetHpLevel() => PlayerInfoManager.Instance.EquipmentData.HpLevel;

    /// <summary>
    /// Get current damages level (0-5)
    /// </summary>
    public int GetDamagesLevel() => PlayerInfoManager.Instance.EquipmentData.DamagesLevel;

    /// <summary>
    /// Get upgrade cost for a specific level (0-4)
    /// Returns -1 if already max level
    /// </summary>
    public int GetUpgradeCost(int currentLevel)
    {
        // At level 5 or above this returns -1 rather than reading past the end of UpgradeCosts. A
        // negative level is not guarded here and would throw.
        if (currentLevel >= EquipmentData.MaxLevel) return -1;
        return UpgradeCosts[currentLevel];
    }

    /// <summary>
    /// Check if player can afford an upgrade
    /// </summary>
    public bool CanAffordUpgrade(int currentLevel)
    {
        int cost = GetUpgradeCost(currentLevel);
        // A cost of -1 would make any balance look sufficient, so the max-level case is rejected
        // before comparing.
        if (cost < 0) return false; // Already max
        return PlayerInfoManager.Instance.ResearchCoins >= cost;
    }

    /// <summary>
    /// Check if a specific upgrade is at max level
    /// </summary>
    public bool IsMaxLevel(UpgradeType upgradeType)
    {
        var equipment = PlayerInfoManager.Instance.EquipmentData;
        return upgradeType switch
        {
            UpgradeType.Defence => equipment.DefenceLevel >= EquipmentData.MaxLevel,
            UpgradeType.Speed => equipment.SpeedLevel >= EquipmentData.MaxLevel,
            UpgradeType.Zoom => equipment.ZoomLevel >= EquipmentData.MaxLevel,
            UpgradeType.Hp => equipment.HpLevel >= EquipmentData.MaxLevel,
            UpgradeType.Damages => equipment.DamagesLevel >= EquipmentData.MaxLevel,
            _ => true
        };
    }

    /// <summary>
    /// Get the level of a specific upgrade
    /// </summary>
    public int GetLevel(UpgradeType upgradeType)
    {
        var equipment = PlayerInfoManager.Instance.EquipmentData;
        return upgradeType switch
        {
            UpgradeType.Defence => equipment.DefenceLevel,
            UpgradeType.Speed => equipment.SpeedLevel,
            UpgradeType.Zoom => equipment.ZoomLevel,
            UpgradeType.Hp => equipment.HpLevel,
            UpgradeType.Damages => equipment.DamagesLevel,
            _ => 0
        };
    }

    /// <summary>
    /// Try to upgrade a specific upgrade type
    /// </summary>
    public bool Upgrade(UpgradeType upgradeType)
    {
        return upgradeType switch
        {
            UpgradeType.Defence => UpgradeDefence(),
            UpgradeType.Speed => UpgradeSpeed(),
            UpgradeType.Zoom => UpgradeZoom(),
            UpgradeType.Hp => UpgradeHp(),
            UpgradeType.Damages => UpgradeDamages(),
            _ => false
        };
    }

    /// <summary>
    /// Try to spend research coins for upgrade
    /// </summary>
    private bool TrySpendResearchCoins(int cost)
    {
        // Returns false without spending when the balance is short, so a failed upgrade never
        // changes coins or level. SubResearchCoins is only reached after this check passes.
        if (PlayerInfoManager.Instance.ResearchCoins < cost)
        {
            GD.Print($"Not enough research coins. Need {cost}, have {PlayerInfoManager.Instance.ResearchCoins}");
            return false;
        }

        PlayerInfoManager.Instance.SubResearchCoins(cost);
        return true;
    }
}
