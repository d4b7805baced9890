/*
 * Turns taps and clicks on the tile map into weapon placements, and tracks ammunition and refill
 * timers for four slots: slot 0 from InsectNetWeaponId and slots 1 to 3 from the first three
 * equipped entries. _Ready builds Weapons, and InitCooldownsAmmos fills the parallel _ammos,
 * _maxAmmos and timer arrays, all indexed by slot. Init must supply the tile map before any shot
 * can land. Input passes _UnhandledInput's drag and switch filters, then HandleShotInput checks
 * the tile and either picks up diamonds or calls Shot, which spends ammo, starts the slot timer
 * and spawns a weapon child. Timer timeouts refill a slot and push the count to the parent
 * LevelManager.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

[ScriptPath("res://components/WeaponManager.cs")]
public partial class WeaponManager : Node
{
	private const int SwitchButtonSize = 32;
	/// <summary>
	/// Length of one touch drag event's Relative vector above which the gesture counts as a drag;
	/// GetScreenDragDistance returns 0 for mouse motion, so mouse moves never set _wasDragging.
	/// </summary>
	private const float MinScreenDrag = 3.0f;
	/// <summary>
	/// Seconds after the touch switch button is released during which taps are ignored; with 60
	/// frames per second the window closes on about the 31st frame, once the sum exceeds 0.5.
	/// </summary>
	private const float WeaponSwitchTimer = 0.5f;

	private PlayerInfoManager _playerInfoManager;
	private GameManager _gameManager;
	private Label _ammoLabel;
	private Node _weaponRepository;
	private Timer _cooldown1;
	private Timer _cooldown2;
	private Timer _cooldown3;
	private Timer _cooldown4;
	private AnimationPlayer _animationPlayer;
	private Camera2D _camera;
	private WeaponBase _currentWeapon;

	/// <summary>
	/// Copy of the current slot's ammo, taken at each _UnhandledInput call and read by
	/// HandleShotInput to refuse a shot at 0.
	/// </summary>
	private int _ammo = 0;
	private bool _isShotAllowed = false;
	/// <summary>
	/// Indexed like _cooldowns; a slot whose equipped entry is -1 keeps 0 in both arrays, so it can
	/// never shoot or refill to more than 0.
	/// </summary>
	private int[] _ammos = new int[4];
	private int[] _maxAmmos = new int[4];
	private Timer[] _cooldowns;
	private bool _wasDragging = false;
	private bool _startHeaderFinished = true;
	private bool _weaponSwitchReleased = false;
	private float _weaponSwitchTimer = 0.0f;

	[Export]
	private int[] _tilesFloor = Array.Empty<int>();

	[Export]
	private int[] _tilesForgroundMask = Array.Empty<int>();

	private Node _currentScene;
	private int _tileSize;
	private TileMapContainer _tileMapContainer;
	private Node2D _diamondsContainer;
	private int _weaponSlotId;

	public List<WeaponBase> Weapons; // 0 => Laser, 1...4 => Equiped Weapons

	/// <summary>
	/// Latest drag event per touch index; entries are removed only when that finger's touch is
	/// released.
	/// </summary>
	private Dictionary<int, InputEvent> _events = new();
	/// <summary>
	/// A list, so the same bonus type can be added twice and ApplyBonus then applies it twice.
	/// </summary>
	private List<BonusManager.BonusType> _activeBonus;

	public WeaponManager()
	{
		_activeBonus = new List<BonusManager.BonusType>();
	}

	public override void _Ready()
	{
		_cooldown1 = GetNode<Timer>("WeaponCooldown1") ?? throw new ArgumentNullException("Error weapon cooldown 1 not found");
		_cooldown2 = GetNode<Timer>("WeaponCooldown2") ?? throw new ArgumentNullException("Error weapon cooldown 2 not found");
		_cooldown3 = GetNode<Timer>("WeaponCooldown3") ?? throw new ArgumentNullException("Error weapon cooldown 3 not found");
		_cooldown4 = GetNode<Timer>("WeaponCooldown4") ?? throw new ArgumentNullException("Error weapon cooldown 4 not found");

		_tileSize = GameManager.TileSize;
		var root = GetTree().Root;
		// After autoloads, the running scene is the root's last child.
		_currentScene = root.GetChild(root.GetChildCount() - 1);

		_weaponRepository = GetNode("/root/WeaponRepository");
		_camera = GetNode<Camera2D>("/root/Level/CameraVS") ?? throw new Exception("Error camera not connected");

		// Init players weapons
		Weapons = new List<WeaponBase>();
		Weapons.Add(WeaponRepository.Instance.GetWeaponInstance(PlayerInfoManager.InsectNetWeaponId));
		var weaponsEquiped = PlayerInfoManager.Instance.WeaponsEquiped;
		// Empty entries (-1) keep their place as null, so Weapons[N+1] is equipped entry N, as
		// for _ammos and the cooldowns.
		foreach (int id in weaponsEquiped)
		{
			if (id == -1) Weapons.Add(null);
			else {
				Weapons.Add(WeaponRepository.Instance.GetWeaponInstance(id));
			}
		}
		// Slot 1 is the first equipped weapon, not the laser. If that slot is empty, SetWeapon
		// logs an error and _currentWeapon stays null.
		SetWeapon(1);
		_cooldowns = new Timer[] { _cooldown1, _cooldown2, _cooldown3, _cooldown4 };

		InitCooldownsAmmos();
	}

	public override void _Process(double delta)
	{
		if (_weaponSwitchReleased)
		{
			_weaponSwitchTimer += (float)delta;
		}

		if (_weaponSwitchTimer > WeaponSwitchTimer)
		{
			ResetWeaponSwitchTimer();
		}
	}

	public IEnumerable<Timer> GetCooldowns()
	{
		return _cooldowns;
	}

	public void SetWeapon(int slotId)
	{
		// Rejects slots outside Weapons and empty equipped slots, leaving the previous weapon and
		// slot active.
		if (slotId < 0 || slotId >= Weapons.Count || Weapons[slotId] == null)
		{
			GD.PrintErr($"Invalid weapon ID: {slotId}. Cannot set weapon.");
			return;
		}
		_currentWeapon = Weapons[slotId];
		_weaponSlotId = slotId;
	}


	public void Init(TileMapContainer tileMap)
	{
		_tileMapContainer = tileMap;
		_diamondsContainer = GetNode<Node2D>("/root/Level/DiamondsContainer");
	}

	/// <summary>
	/// Reads cooldown and ammo from throwaway instances, applies the speed bonus to each wait time
	/// and records the starting ammo as the maximum; only equipped entries 0 to 2 are read,
	/// matching the four timers.
	/// </summary>
	private void InitCooldownsAmmos()
	{
		WeaponBase laser = WeaponRepository.Instance.GetWeaponInstance(PlayerInfoManager.InsectNetWeaponId);
		_cooldown1.WaitTime = ApplySpeedBonusToCooldown(laser.Cooldown);
		_ammos[0] = laser.Ammo;
		// The instance was needed only for its values, so it is queued for deletion right away.
		laser.QueueFree();
		var weaponsEquiped = PlayerInfoManager.Instance.WeaponsEquiped;
		int slot2 = weaponsEquiped[0];
		int slot3 = weaponsEquiped[1];
		int slot4 = weaponsEquiped[2];

		if (slot2 != -1)
		{
			WeaponBase w2 = WeaponRepository.Instance.GetWeaponInstance(slot2);
			_cooldown2.WaitTime = ApplySpeedBonusToCooldown(w2.Cooldown);
			_ammos[1] = w2.Ammo;
			w2.QueueFree();
		}

		if (slot3 != -1)
		{
			WeaponBase w3 = WeaponRepository.Instance.GetWeaponInstance(slot3);
			_cooldown3.WaitTime = ApplySpeedBonusToCooldown(w3.Cooldown);
			_ammos[2] = w3.Ammo;
			w3.QueueFree();
		}

		if (slot4 != -1)
		{
			WeaponBase w4 = WeaponRepository.Instance.GetWeaponInstance(slot4);
			_cooldown4.WaitTime = ApplySpeedBonusToCooldown(w4.Cooldown);
			_ammos[3] = w4.Ammo;
			w4.QueueFree();
		}

		for (int i = 0; i < _ammos.Length; i++)
		{
			_maxAmmos[i] = _ammos[i];
		}
	}

	private float ApplySpeedBonusToCooldown(float baseCooldown)
	{
		return EquipmentManager.Instance.ApplySpeedBonus(baseCooldown);
	}

	/// <summary>
	/// A shot needs a touch or mouse button event that is not part of a drag, not sent while the
	/// switch action is held and not within the switch window.
	/// </summary>
	public override void _UnhandledInput(InputEvent @event)
	{

		if (!_startHeaderFinished) return;

		_ammo = _ammos[_weaponSlotId];
		if (Input.IsActionPressed("ui_switch_weapon")) return;

		float screenDragDistance = GetScreenDragDistance(@event);
		if (screenDragDistance > MinScreenDrag)
		{
			_wasDragging = true;
			return;
		}

		// Despite the name, presses pass this test too; for the mouse, HandleShotInput later drops
		// the press because the left button is still held, so the shot fires on release.
		bool isRelease = @event is InputEventScreenTouch || @event is InputEventMouseButton;
		if (!isRelease) return;

		// After a drag, the release is dropped by the check below and the next press clears the
		// flag, so that press does nothing and only its release can shoot.
		if (@event.IsPressed() && _wasDragging)
		{
			_wasDragging = false;
			return;
		}


		if (_wasDragging || _weaponSwitchReleased)
			return;

		HandleShotInput(@event);
	}

	private void HandleShotInput(InputEvent @event)
	{
		if (_tileMapContainer == null)
		{
			GD.PrintErr("WeaponManager: _tileMapContainer is null. Cannot handle shot input.");
			return;
		}

		// The viewport's active camera is used here, not the _camera field.
		Camera2D camera = GetViewport().GetCamera2D();
		if (camera == null)
		{
			GD.PrintErr("WeaponManager: Camera2D is null. Cannot get mouse position.");
			return;
		}
		Vector2 mousePos = camera.GetGlobalMousePosition();

		TileMapLayer groundLayer = _tileMapContainer.GetGround();
		if (groundLayer == null)
		{
			GD.PrintErr("WeaponManager: Ground TileMap is null.");
			return;
		}

		// The global pointer position is made local to the ground layer before converting to grid
		// coordinates.
		Vector2 localMousePos = groundLayer.ToLocal(mousePos);
		Vector2I gridCoord = _tileMapContainer.LocalToMap(localMousePos);

		if (!_tileMapContainer.HasGroundAtMapPosition(gridCoord)) return; // Tile non trouvée
		if (_tileMapContainer.HasWallCellAtMapPosition(gridCoord)) return; // Sur base alien
		if (TileAlreadyUses(gridCoord)) return; // Deja utilisée

		// Pas de tir si drag ou clic maintenu
		if (@event is InputEventScreenDrag || Input.IsMouseButtonPressed(MouseButton.Left))
		{
			return;
		}

		// Tir sur la tile
		List<Node> diamonds = TileHasDiamonds(gridCoord);
		// A tile holding diamonds is collected instead of shot, and collecting costs no ammo.
		if (diamonds.Count > 0)
		{
			PickUpDiamonds(diamonds);
		}
		else
		{
			if (_ammo == 0) return;
			Shot(gridCoord);
		}
	}
	/// <summary>
	/// Spends one ammo from the active slot and spawns a new weapon instance centred on the tile.
	/// </summary>
	private void Shot(Vector2I tilePos)
	{
		if (_tileMapContainer == null)
		{
			GD.PrintErr("WeaponManager: _tileMapContainer is null. Cannot shoot.");
			return;
		}
		if (this._currentWeapon == null)
		{
			GD.PrintErr("WeaponManager: _currentWeapon is null. Cannot shoot.");
			return;
		}
		if (_weaponSlotId < 0 || _weaponSlotId >= _ammos.Length)
		{
			GD.PrintErr($"WeaponManager: Invalid weapon slot ID: {_weaponSlotId}");
			return;
		}

		Vector2 localPos = _tileMapContainer.MapToLocal(tilePos);

		// On démarre le cooldown seulement si on vient de tirer le premier coup (des munitions utilisée)
		if (_ammos[_weaponSlotId] == _currentWeapon.Ammo)
		{
			// The timer thus runs from the first shot taken from a full slot: with 3 ammo and a 2
			// s wait, shots at 0 s, 0.5 s and 1 s empty the slot, and the timeout at 2 s refills
			// it.
			if (_weaponSlotId < _cooldowns.Length && _cooldowns[_weaponSlotId] != null)
			{
				_cooldowns[_weaponSlotId].Start();
			}
		}

		if (_ammos[_weaponSlotId] == 0) return;

		_ammos[_weaponSlotId]--;

		// The ammo display is updated only through the parent, so this node must sit directly
		// under a LevelManager.
		LevelManager levelManager = GetParent<LevelManager>(); 
		if (levelManager != null)
		{
			levelManager.UpdaAmmoUIControl(_weaponSlotId, _ammos[_weaponSlotId]);
		}
		else
		{
			GD.PrintErr("WeaponManager: LevelManager parent is null.");
		}



		localPos = GameManager.CenterOnTile(localPos);

		int weaponId;
		// The weapon id is worked out again from the equipped list, whose entry _weaponSlotId - 1
		// is _currentWeapon.
		if (_weaponSlotId == 0)
		{
			weaponId = PlayerInfoManager.InsectNetWeaponId;
		}
		else
		{
			int[] equippedWeapons = PlayerInfoManager.Instance?.WeaponsEquiped;
			if (equippedWeapons == null || _weaponSlotId - 1 < 0 || _weaponSlotId - 1 >= equippedWeapons.Length)
			{
				GD.PrintErr($"WeaponManager: Invalid weapon slot index: {_weaponSlotId - 1}");
				return;
			}
			weaponId = equippedWeapons[_weaponSlotId - 1];
		}

		if (GameStatManager.Instance != null && GameStatManager.Instance.IsRecording)
		{
			GameStatManager.Instance.RegisterShot(weaponId);
		}

		if (WeaponRepository.Instance == null)
		{
			GD.PrintErr("WeaponManager: WeaponRepository.Instance is null.");
			return;
		}
		// The spawned weapon becomes a child of this node, so TileAlreadyUses blocks further shots
		// on that tile while it remains.
		WeaponBase weapon = WeaponRepository.Instance.GetWeaponInstance(weaponId);
		if (weapon == null)
		{
			GD.PrintErr($"WeaponManager: Failed to get weapon instance for ID: {weaponId}");
			return;
		}
		weapon.Position = localPos;
		AddChild(weapon);
		ApplyBonus(ref weapon);
		if (weapon.HasMethod("Active"))
		{
			weapon.Call("Active");
		}
	}

	/// <summary>
	/// Each diamond must expose a PickUp method, called by name through Godot.
	/// </summary>
	private static void PickUpDiamonds(List<Node> diamonds)
	{
		foreach (var diamond in diamonds)
		{
			diamond.Call("PickUp");
		}
	}

	/// <summary>
	/// Every child of the diamonds container must be a Node2D, as Cast throws otherwise; positions
	/// are read in container-local space.
	/// </summary>
	private List<Node> TileHasDiamonds(Vector2I tilePosition)
	{
		List<Node> diamonds = [];
		if (_diamondsContainer == null || _tileMapContainer == null)
		{
			return diamonds;
		}
		foreach (Node2D diamond in _diamondsContainer.GetChildren().Cast<Node2D>())
		{
			Vector2I mapPosition = _tileMapContainer.LocalToMap(diamond.Position); 
			if (mapPosition == tilePosition)
			{
				diamonds.Add(diamond);
			}
		}
		return diamonds;
	}

	/// <summary>
	/// Ground cells minus wall cells and cells holding a weapon child; Contains scans the wall
	/// array for each ground cell.
	/// </summary>
	public IEnumerable<Vector2I> GetFreeGroundTiles()
	{
		List<Vector2I> freeGroundTiles = [];
		Godot.Collections.Array<Vector2I> groundTiles = _tileMapContainer.GetGround().GetUsedCells();
		Godot.Collections.Array<Vector2I> wallTiles = _tileMapContainer.GetWalls().GetUsedCells();
		foreach (Vector2I tile in groundTiles)
		{
			if (!TileAlreadyUses(tile) && !wallTiles.Contains(tile)) freeGroundTiles.Add(tile);
		}
		return freeGroundTiles;
	}
	
	/// <summary>
	/// Only WeaponBase children count, and their positions are mapped back to grid cells the same
	/// way shots are placed.
	/// </summary>
	private bool TileAlreadyUses(Vector2I tilePosition)
	{
		foreach (Node child in GetChildren())
		{
			if (child is WeaponBase weapon)
			{
				Vector2I mapPosition = _tileMapContainer.LocalToMap(weapon.Position);
				if (mapPosition == tilePosition)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// With three or more tracked fingers, the method also falls through to 0.
	/// </summary>
	private float GetScreenDragDistance(InputEvent @event)
	{
		// Handle touch events
		if (@event is InputEventScreenDrag touchEvent)
		{
			// Each touch index keeps its latest drag event until its finger is lifted. While two
			// fingers drag, a drag returns 0 and counts as no drag.
			_events[touchEvent.Index] = touchEvent;
			if (_events.Count == 1)
			{
				return touchEvent.Relative.Length();
			}
			else if (_events.Count == 2)
			{
				return 0f;
			}
		}
		else if (@event is InputEventScreenTouch touchRelease && !touchRelease.Pressed)
		{
			// A lifted finger frees its index, so the remaining finger counts as a single drag
			// again.
			_events.Remove(touchRelease.Index);
		}
		return 0f;
	}

	/// <summary>
	/// Called from _Process once the window has elapsed, reopening shot input.
	/// </summary>
	private void ResetWeaponSwitchTimer()
	{
		_weaponSwitchReleased = false;
		_weaponSwitchTimer = 0f;
	}


	// Signal connections
	private void OnWeaponCooldown1Timeout()
	{
		// The timer is stopped after refilling, so it runs again only when Shot starts it on the
		// next first shot.
		_ammos[0] = _maxAmmos[0];
		GetParent<LevelManager>().UpdaAmmoUIControl(0, _ammos[0]);
		_cooldown1.Stop();
	}

	private void OnWeaponCooldown2Timeout()
	{
		
		_ammos[1] = _maxAmmos[1];
		GetParent<LevelManager>().UpdaAmmoUIControl(1, _ammos[1]);
		_cooldown2.Stop();
	}

	private void OnWeaponCooldown3Timeout()
	{
		_ammos[2] = _maxAmmos[2];
		GetParent<LevelManager>().UpdaAmmoUIControl(2, _ammos[2]);
		_cooldown3.Stop();
	}

	private void OnWeaponCooldown4Timeout()
	{
		_ammos[3] = _maxAmmos[3];
		GetParent<LevelManager>().UpdaAmmoUIControl(3, _ammos[3]);
		_cooldown4.Stop();
	}

	/// <summary>
	/// Opens the ignore window; _Process then counts it down.
	/// </summary>
	private void OnSwitchWeaponTouchButtonReleased()
	{
		_weaponSwitchReleased = true;
	}

	/// <summary>
	/// Re-enables input once the level start header animation ends.
	/// </summary>
	private void OnUXAnimationPlayerAnimationFinished(StringName animName)
	{
		if (animName == "LevelStartHeader")
		{
			_startHeaderFinished = true;
		}
	}

	/// <summary>
	/// Pauses the whole scene tree, not just weapons.
	/// </summary>
	public void Pause()
	{
		GetTree().Paused = true;
	}

	public void Play()
	{
		GetTree().Paused = false;
	}

	public int GetCurrentWeaponSlot(){
		return _weaponSlotId;
	}

	/// <summary>
	/// For each active bonus, doubles the matching stat when the weapon implements the matching
	/// interface; others are skipped, and AerialDrop has no case here.
	/// </summary>
	internal void ApplyBonus(ref WeaponBase weapon)
	{

		foreach(var bonusType in _activeBonus)
		{
			switch(bonusType)
			{
				case(BonusManager.BonusType.SpeedX2):
					ISpeedable weaponSpeed = weapon as ISpeedable;
					if (weaponSpeed != null) weaponSpeed.MultiplySpeed(2);
					break;
				case(BonusManager.BonusType.RangeX2):
					IRangeable weaponRange = weapon as IRangeable;
					if (weaponRange != null) weaponRange.MultiplyRange(2);
					break;
				case(BonusManager.BonusType.LifeTimeX2):
					ILifeTimeable weaponLifeTime = weapon as ILifeTimeable;
					if (weaponLifeTime != null) weaponLifeTime.MultiplyLifeTime(2);
					break;
				case(BonusManager.BonusType.DamageX2):
					IDamageable weaponDamage = weapon as IDamageable;
					if (weaponDamage != null) weaponDamage.MultiplyDamages(2);
					break;
			}
		}

	}

	internal void AddActiveBonus(BonusManager.BonusType bonusType)
	{
		_activeBonus.Add(bonusType);
	}

	/// <summary>
	/// Spawns a weapon at the cell's map position without ammo, cooldown, occupancy checks or tile
	/// centring; bonuses are applied before the node enters the tree.
	/// </summary>
	internal void Shot(Vector2I cell, int weaponId)
	{
		if (GameStatManager.Instance != null && GameStatManager.Instance.IsRecording)
		{
			GameStatManager.Instance.RegisterShot(weaponId);
		}

		Vector2 aerialPos = _tileMapContainer.MapToLocal(cell);
		var weapon = WeaponRepository.Instance.GetWeaponInstance(weaponId);
		weapon.Position = aerialPos;
		ApplyBonus(ref weapon);
		AddChild(weapon);
		if (weapon.HasMethod("Active"))
		{
			weapon.Call("Active");
		}
	}

	/// <summary>
	/// Needs a successful SetWeapon, since _currentWeapon stays null otherwise.
	/// </summary>
	public int GetCurrentWeaponId(){
		return _currentWeapon.Id;
	}

	public int GetCurrentWeaponSpriteFrame(){
		return _currentWeapon.PreviewSpriteFrame;
	}

	/// <summary>
	/// Null Weapons entries fail every type test and never appear; the Where result is lazy, so it
	/// reflects Weapons when enumerated.
	/// </summary>
	internal IEnumerable<WeaponBase> GetWeaponsByBonusTypeCompatibility(BonusManager.BonusType bonusType)
	{
		return bonusType switch
		{
			BonusManager.BonusType.SpeedX2 => Weapons.Where(w=> w is ISpeedable),
			BonusManager.BonusType.RangeX2 => Weapons.Where(w=> w is IRangeable),
			BonusManager.BonusType.LifeTimeX2 => Weapons.Where(w=> w is ILifeTimeable),
			BonusManager.BonusType.DamageX2 => Weapons.Where(w=> w is IDamageable),
			BonusManager.BonusType.AerialDrop => Weapons.Where(w=> w is IAerialDropable),
			_ => Enumerable.Empty<WeaponBase>()
		};	
	}

	/// <summary>
	/// Doubles each slot's maximum and refills to it: a max of 3 becomes 6 and the slot holds 6,
	/// while an empty slot stays 0.
	/// </summary>
	internal void DoubleAmmo()
	{
		for(int i =0; i< _maxAmmos.Length; i++)
		{
			_maxAmmos[i] *=2;
			_ammos[i] = _maxAmmos[i];
			GetParent<LevelManager>().UpdaAmmoUIControl(i, _ammos[i]);
		}
	}

}
