/*
 * Offers and applies bonuses between waves. On every second call to OnNextWave, PromptBonus builds
 * a candidate list from the current weapons' capabilities plus three bonuses that are always
 * available, picks two at random and passes them to the UI together with their sprite ids.
 * ApplyBonus carries out a given bonus through the weapon or level manager. _Ready must run first
 * because it resolves those node references.
 */
using Godot;
using System;

using System.Collections.Generic;
using System.Linq;

public partial class BonusManager : Node
{
	
	private WeaponManager _weaponManager;
	private UIControl _uiControl;
	private LevelManager _levelManager;
	private int _waveIndex;
	public enum BonusType
	{
		AmmoX2 = 0, SpeedX2 = 1, AerialDrop=2, DamageX2=3, RangeX2=4, LifeTimeX2=5, HpPlus=6

	}
	/// <summary>
	/// Number of tiles struck by one aerial drop.
	/// </summary>
	private const int AerialDropShot = 15;
	
	// Called when the node enters the scene tree for the first time.
	public override void _Ready()
	{
		_weaponManager = GetNode<WeaponManager>("/root/Level/WeaponManager")
			?? throw new ArgumentNullException("Error: WeaponManager not found");
		
		_uiControl = GetNodeOrNull<UIControl>("/root/Level/CanvasLayer/UIControl")
			?? throw new NullReferenceException("UIControl not found");
		
		_levelManager = GetNode<LevelManager>("/root/Level") 
			?? throw new ArgumentNullException("Error: LevelManager not found");
	}

	/// <summary>
	/// Sprite ids follow their own order rather than the enum values; for example AerialDrop (2)
	/// maps to sprite 3.
	/// </summary>
	public int BonusSpriteToSpriteId(BonusType bonusType)=>  bonusType switch{
		BonusType.AerialDrop => 3,
		BonusType.AmmoX2 => 2,
		BonusType.DamageX2 =>6,
		BonusType.HpPlus =>5,
		BonusType.LifeTimeX2 =>1,
		BonusType.RangeX2 =>4,
		BonusType.SpeedX2 =>0,
		_=>0
	};
	public void PromptBonus()
	{
		// A type is added once per weapon that supports it, so types shared by several weapons are
		// drawn more often.
		List<BonusType> possibleBonus= new();
		foreach (var weapon in _weaponManager.Weapons) {
			if (weapon is IDamageable){
				possibleBonus.Add(BonusType.DamageX2);
			}
			if (weapon is IRangeable){
				possibleBonus.Add(BonusType.RangeX2);
			}
			if (weapon is ILifeTimeable){
				possibleBonus.Add(BonusType.LifeTimeX2);
			}
			if (weapon is ISpeedable){
				possibleBonus.Add(BonusType.SpeedX2);
			}
		}
		// These three are always present, so the list holds at least three entries and picking two
		// cannot throw.
		possibleBonus.Add(BonusType.AmmoX2);
		possibleBonus.Add(BonusType.HpPlus);
		possibleBonus.Add(BonusType.AerialDrop);
		var selectedBonus = PickNBonus(2,possibleBonus);
		var left = BonusSpriteToSpriteId(selectedBonus.ElementAt(0));
		var right = BonusSpriteToSpriteId(selectedBonus.ElementAt(1));
		
		_uiControl.PromptBonus(left,right,selectedBonus.ElementAt(0),selectedBonus.ElementAt(1));
	}
	public void OnNextWave() {
		_waveIndex ++;
		// The counter is incremented before the check, so prompts happen on the 2nd, 4th, 6th call
		// and so on.
		if (_waveIndex % 2 == 0) PromptBonus();
	}
	public static IEnumerable<BonusType> PickNBonus(int n, IEnumerable<BonusType> bonusList) {
		if (n > bonusList.Count()) throw new ArgumentException("n cannot be greater than the number of available bonuses");
		Random random = new();
    
		// Sorting by random keys shuffles the list before taking the first n.
		var shuffled = bonusList.OrderBy(x => random.Next()).Take(n).ToArray();
    
		return shuffled.OrderBy(_ => random.Next()).Take(n).ToArray();
	}

	public void ApplyBonus(BonusType type)
	{
		switch (type) {
			case BonusType.AmmoX2:
				_weaponManager.DoubleAmmo();
				break;
			case BonusType.AerialDrop:
				ExecuteAerialDrop();
				break;
			case BonusType.HpPlus:
				_levelManager.AddHp(50);
				break;
			case BonusType.SpeedX2:
			case BonusType.DamageX2:
			case BonusType.RangeX2:
			case BonusType.LifeTimeX2:
				// The four stat bonuses share one path; any value not matched here does nothing.
				_weaponManager.AddActiveBonus(type);
				break;
			
		}
	}

	private void ExecuteAerialDrop() {
		var groundTiles = _weaponManager.GetFreeGroundTiles();
		List<Vector2I> tiles = [];
		Random random = new();
		// Fewer than AerialDropShot tiles are hit when fewer free tiles exist.
		tiles = [.. groundTiles.OrderBy(x => random.Next()).Take(AerialDropShot)];
		foreach (Vector2I coord in tiles) {
			
			_weaponManager.Shot(coord, 0);
		}
	}
}
