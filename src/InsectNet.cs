using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class InsectNet : WeaponBase
{

    # region attributes

    private bool _captureSucess = false;
    private MobManager _mobManager;
    private LevelManager _levelManager;
    private AnimationPlayer _animationPlayer;
    #endregion

    #region exports
    [Export]
    public AudioStreamPlayer MissAttackStreamPlayer;

    [Export]
    public AudioStreamPlayer SuccessStreamPlayer;

    #endregion

    #region godot_functions
    public override void _Ready()
    {
        _mobManager = GetNode<MobManager>("/root/Level/MobManager") ?? throw new ArgumentNullException("Error: MobManager not found");
        _levelManager = GetNode<LevelManager>("/root/Level") ?? throw new ArgumentNullException("Error: LevelManager not found");
        _animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer") ?? throw new ArgumentNullException("Error: AnimationPlayer not found");
        _animationPlayer.Play("catch");
    }
    #endregion

    public override void Init(int quality, int level, string weaponName = "", string description = "", int previewSpriteFrame = 0)
    {
        string name = string.IsNullOrEmpty(weaponName) ? "InsectNet" : weaponName;
        string desc = string.IsNullOrEmpty(description) ? "This weapon help you to capture Vermine and get an analysis in the lab." : description;
        int spriteFrame = (previewSpriteFrame == 0) ? 12 : previewSpriteFrame;
        base.Init(quality, level, name, desc, spriteFrame);
        UpdateAmmo();
    }

    //methods

    private void UpdateAmmo()
    {
        // One shot plus one per quality level, so quality 2 gives 3 ammo.
        Ammo = 1 + Quality;
        SetStat(VSConstManager.WeaponStat.Ammo, Ammo);
    }

    /// <summary>
    /// This function is used to capture vermine
    /// </summary>
    /// <returns>if the capture succed or not</returns>
    private bool CatchMob()
    {
        List<Vector2I> tileList = new List<Vector2I>();
        Vector2I worldCellInMap = _levelManager.WorldToMap(Position);


        List<Vermine> vermines = new List<Vermine>();
        //Find Vermines near the net
        tileList = GetTilesInRadius(worldCellInMap, 1);

        foreach (Vector2I tile in tileList)
        {
            vermines.AddRange(_mobManager.GetMobsOnTile(tile));
        }

        // Only one pest is tried per throw: the first one found in tile order, which starts at the
        // top-left offset.
        Vermine vermineToCatch = vermines.FirstOrDefault();

        //Try to catch the vermine
        bool catchSucess = false;


        //If the vermine have been catched, add it to the capture list in PlayerInfoManager, add it's coins and free it
        if (vermineToCatch != null)
        {
            // This is a single roll. A failed roll leaves the pest untouched.
            catchSucess = CaptureSucess(vermineToCatch.GetHp(), vermineToCatch.HpMax);
            if (catchSucess)
            {
                // The coins are read before RemoveMob is called.
                int vermineCoins = vermineToCatch.Coins;
                _mobManager.RemoveMob(vermineToCatch);

                // Coin values of zero or less add nothing.
                if (vermineCoins > 0)
                {
                    _levelManager.AddCoins(vermineCoins);
                }
                PlayerInfoManager.Instance.AddCapturedVermine(vermineToCatch.Id);

            }
        }
        return catchSucess;
    }

    #region ToCheck


    /// <summary>
    /// Get all tile coordinates inside the circle radius for a given tile position
    /// </summary>
    /// <param name="origin">tile coordinate of the circle center</param>
    /// <param name="radius">radius of the circle</param>
    /// <returns>All the tile coordinates in a list of Vector2I</returns>
    private List<Vector2I> GetTilesInRadius(Vector2I origin, int radius)
    {
        List<Vector2I> tiles = new List<Vector2I>();
        //2D foreach over the tile offsets in the bbox of the circle, if the offset is inside the circle, add the tile to the list
        for (int i = -radius; i <= radius; i++)
        {
            for (int j = -radius; j <= radius; j++)
            {
                // The offsets are relative to the origin, so the circle is centred at 0,0. With
                // radius 1 the corners are left out (1+1 > 1), which gives 5 tiles: the centre and
                // the four orthogonal neighbours.
                if (IsInRadius(0, 0 , radius, i, j))
                {
                    tiles.Add(new Vector2I(origin.X + i, origin.Y + j));
                }
            }
        }
        return tiles;
    }

    /// <summary>
    /// Check if the point to check is in a circle radius that is the specified size
    /// </summary>
    /// <param name="x">circle center x</param>
    /// <param name="y">circle center y</param>
    /// <param name="r">circle radius</param>
    /// <param name="px">point to be checked x</param>
    /// <param name="py">point to be checked y</param>
    /// <returns>if the point is in the radius</returns>
    private bool IsInRadius(int x, int y, int r, int px, int py)
    {
        int distX = x - px;
        int distY = y - py;
        // Squared distances keep the check in integers. Points exactly on the radius count as
        // inside.
        return distX * distX + distY * distY <= r * r;
    }



    #endregion

    private bool CaptureSucess(int vermineHp, int vermineMaxHp)
    {
        // A pest with zero or less HP is always caught.
        if (vermineHp <= 0)
        {
            return true;
        }

        //Percentage base is 50%. bonus is 10% per Quality level
        float baseChance = 0.5f;
        float bonus = Quality * 0.1f;
        float combinedChance = baseChance + bonus;

        //Calculate the final percentage by lowering the combinied chance by the percentage of the vermine hp
        float percentage = combinedChance * (3.0f * vermineMaxHp - 2.0f * vermineHp) / (3.0f * vermineMaxHp);
        // From Quality 5 up, the combined chance is at least 1.0, so the clamp caps it at
        // certainty.
        percentage = Math.Clamp(percentage, 0.0f, 1.0f);

        //Checking the RNG of the capture succsess
        Random rng = new Random();
        float value = (float)rng.NextDouble();

        // NextDouble returns a value in [0, 1), so a percentage of 1 always succeeds.
        return value <= percentage;
    }


    //Called when an animation is finished
    private void OnAnimationFinished(StringName animationName)
    {
        // The first "catch" animation triggers the capture attempt. Finishing either result
        // animation then frees the net.
        if(animationName == "catch"){
            if(CatchMob()){
                _animationPlayer.Play("capture_sucess");
                SuccessStreamPlayer.Play();
            }
            else
            {
                _animationPlayer.Play("capture_fail");
                MissAttackStreamPlayer.Play();
            }
        }
        else
            QueueFree();
    }

    public override string GetTextData()
    {
        return "This weapon help you to capture Vermine and get an analysis in the lab.";
    }
}
