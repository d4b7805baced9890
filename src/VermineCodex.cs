using System.Collections.Generic;
using System.Linq;
using System;
using Godot;

public partial class VermineCodex : Node2D
{
	/// <summary>
	/// Current vermine ID being displayed
	/// </summary>
	private int currentVermineId = 0;

	/// <summary>
	/// Reference to a label displaying the vermine name.
	/// </summary>
	private Label _numberLabel;

	/// <summary>
	/// Reference to a label displaying the vermine description.
	/// </summary>
	private Label _vermineDescription;

	/// <summary>
	/// Reference to a label displaying the captured vermines count.
	/// </summary>
	private Label _capturedLabel;

	/// <summary>
	/// Reference to the search coins panel
	/// </summary>
	private SearchCoinsPanel _searchCoinsPanel;

	/// <summary>
	/// Reference to an AnimatedSprite2D that plays the animation of the pet.
	/// </summary>
	private AnimatedSprite2D _vermineAnimationSprite2D;

	/// <summary>
	/// Reference to an AnimatedSprite2D that plays the shadow animation of the pet.
	/// </summary>
	private AnimatedSprite2D _vermineShadowAnimationSprite2D;

	/// <summary>
	/// Reference to an Sprite2D that shows "?" for unknown vermines.
	/// </summary>
	private Sprite2D _vermineUnknownSprite2D;

	/// <summary>
	/// Reference to the Sell button
	/// </summary>
	private Button _sellButton;

	/// <summary>
	/// Called when the node enters the scene tree. Initializes UI elements and updates the display.
	/// </summary>
	public override void _Ready()
	{
		_numberLabel = GetNode<Label>("CanvasLayer/Control/Panel/NumberLabel") ?? throw new NullReferenceException("VermineNameLabel not found");
		_vermineDescription = GetNode<Label>("CanvasLayer/Control/Panel/DescriptionLabel") ?? throw new NullReferenceException("VermineDescriptionLabel not found");
		_vermineAnimationSprite2D = GetNode<AnimatedSprite2D>("CanvasLayer/Control/Panel2/AnimatedSprite2D") ?? throw new NullReferenceException("VermineAnimationSprite2D not found");
		_vermineShadowAnimationSprite2D = GetNode<AnimatedSprite2D>("CanvasLayer/Control/Panel2/ShadowAnimatedSprite2D") ?? throw new NullReferenceException("VermineShadowAnimationSprite2D not found");
		_vermineUnknownSprite2D = GetNode<Sprite2D>("CanvasLayer/Control/Panel2/UnkownSprite2D") ?? throw new NullReferenceException("VermineUnknownSprite2D not found");
		_capturedLabel = GetNode<Label>("CanvasLayer/Control/CapturedLabel") ?? throw new NullReferenceException("CapturedLabel not found");
		_searchCoinsPanel = GetNode<SearchCoinsPanel>("CanvasLayer/Control/SearchCoinPanel") ?? throw new NullReferenceException("SearchCoinPanel not found");
		_sellButton = GetNode<Button>("CanvasLayer/Control/SellButton") ?? throw new NullReferenceException("SellButton not found");
		
		// Connect signal from the sell button to our OnSellButtonPressed function
		
		var error = _sellButton.Connect(Godot.BaseButton.SignalName.Pressed, Callable.From(OnSellButtonPressed));
		// A failed connection stops startup instead of leaving a Sell button that does nothing.
		if (error != Error.Ok)
		{
			throw new ArgumentException($"Error connecting SellButton Pressed signal: {error}");
		}

		// Initialize and display the research coins
		UpdateResearchCoinsDisplay();
		
		// Initialize and display the vermine
		UpdateVermineDisplay(0);
	}
	
	/// <summary>
	/// Updates the vermine display with the specified ID.
	/// </summary>
	private void UpdateVermineDisplay(int vermineId)
	{
		// Creatures the player has not met show placeholders and have their sprites and Sell
		// button hidden.
		if (PlayerInfoManager.Instance.VerminesKnown.Contains(vermineId))
		{
			VermineData vermineData = VermineRepository.Instance.Find(vermineId);

			// This is the row height in pixels of a sprite sheet, used as the per-line vertical
			// step.
			const int vermineSpriteHeight = 256;

			// D3 pads to at least three digits, so 7 shows as "#007". Larger IDs such as 1234 are
			// not cut.
			_numberLabel.Text = "#" + vermineId.ToString("D3") + " "
				+ TranslationManager.Tr($"vermine.{vermineId}.name");
			_vermineDescription.Text = TranslationManager.Tr("vermine.description") 
				+ " " + TranslationManager.Tr($"vermine.{vermineId}.description")
				+ "\n";
			_vermineDescription.Text += $"{TranslationManager.Tr("vermine.health")} {vermineData.OverrideStats.HpMax}\n";
			_vermineDescription.Text += $"{TranslationManager.Tr("vermine.res_burning")} {vermineData.OverrideStats.ResBurning}\n";
			_vermineDescription.Text += $"{TranslationManager.Tr("vermine.res_lightning")} {vermineData.OverrideStats.ResLighting}\n";
			_vermineDescription.Text += $"{TranslationManager.Tr("vermine.res_explosive")} {vermineData.OverrideStats.ResExplosive}\n";
			_vermineDescription.Text += $"{TranslationManager.Tr("vermine.res_toxic")} {vermineData.OverrideStats.ResToxic}\n";
			_vermineDescription.Text += $"{TranslationManager.Tr("vermine.res_slashing")} {vermineData.OverrideStats.ResSlashing}\n";
			_vermineDescription.Text += $"{TranslationManager.Tr("vermine.res_control")} {vermineData.OverrideStats.ResControl}\n";
			_vermineDescription.Text += $"{TranslationManager.Tr("vermine.res_defensive")} {vermineData.OverrideStats.ResDefencive}\n";

			// Update shaddow sprite_frames with the new offset based on pet sprite index
			string shadowFileName = GetShadowFileName(vermineData.SpriteFile);
			// The shadow always uses row 0 of its own file, while the creature sprite uses its
			// SpriteLine row.
			_vermineShadowAnimationSprite2D.SpriteFrames = GetShiftAnimationFrames(_vermineShadowAnimationSprite2D, vermineSpriteHeight, shadowFileName, 0);

			// Update pet sprite_frames with the new offset based on pet sprite index
			_vermineAnimationSprite2D.SpriteFrames = GetShiftAnimationFrames(_vermineAnimationSprite2D, vermineSpriteHeight, vermineData.SpriteFile, vermineData.SpriteLine);
			
			// show/hide
			_vermineUnknownSprite2D.Hide();
			_vermineAnimationSprite2D.Show();
			_vermineShadowAnimationSprite2D.Show();

			// Play animations
			_vermineAnimationSprite2D.Play("walk_left", 1, false);
			_vermineShadowAnimationSprite2D.Play("walk", 1, false);

			// Update captured count
			int capturedCount = PlayerInfoManager.Instance.GetCapturedVermineCount(vermineId);
			// The denominator is a fixed 10, independent of the creature.
			_capturedLabel.Text = $"{TranslationManager.Tr("game.captured")} {capturedCount}/{PlayerInfoManager.MaxCapturedPerType}";
			_capturedLabel.Show();
			
			// Update sell button state
			_sellButton.Disabled = capturedCount <= 0; // Disable if no vermines to sell
			_sellButton.Show();
		}
		else
		{
			string unknown = TranslationManager.Tr("game.unknown");
			_numberLabel.Text = "#" + unknown + " - " + unknown;
			_vermineDescription.Text = TranslationManager.Tr("vermine.description") + " " + unknown;
			
			// show/hide
			_vermineAnimationSprite2D.Hide();
			_vermineShadowAnimationSprite2D.Hide();
			_vermineUnknownSprite2D.Show();
			
			_capturedLabel.Text = TranslationManager.Tr("game.captured") + " " + unknown;
			_capturedLabel.Show();
			
			_sellButton.Hide();
		}
	}
	
	/// <summary>
	/// Updates (refreshes) the research coin display with the current amount from PlayerInfoManager.
	/// Should be called whenever the research coin amount changes.
	/// </summary>
	private void UpdateResearchCoinsDisplay()
	{
		_searchCoinsPanel.UpdateResearchCoins();
	}
	
	/// <summary>
	/// Determines the shadow file name based on the sprite file name.
	/// </summary>
	private string GetShadowFileName(string spriteFileName)
	{
		// Null or empty is returned as is, which makes the frame rewrite skip loading a texture.
		if (string.IsNullOrEmpty(spriteFileName))
		{
			return spriteFileName;
		}
		
		// Get the file extension
		int lastDot = spriteFileName.LastIndexOf('.');
		// Requiring lastDot > 0 treats a leading dot as part of the name. "rat.png" becomes
		// "rat_shadow.png", and ".png" becomes ".png_shadow".
		if (lastDot > 0)
		{
			string name = spriteFileName.Substring(0, lastDot);
			string extension = spriteFileName.Substring(lastDot);
			return name + "_shadow" + extension;
		}
		
		// If no extension, just add _shadow
		return spriteFileName + "_shadow";
	}
	
	/// <summary>
	/// Updates the SpriteFrames of the animated sprite with an atlas region offset for each animation frame.
	/// Keeps the same animation names as the original animation sprites.
	/// Loads a specific sprite file and uses the index to determine which line/row to use.
	/// </summary>
	/// <param name="animatedSprite2D">The AnimatedSprite2D to read frames from</param>
	/// <param name="shiftY">The Y offset in pixels</param>
	/// <param name="spriteFileName">The sprite file name to load</param>
	/// <param name="spriteLine">The line from the sprite file</param>
	private SpriteFrames GetShiftAnimationFrames(AnimatedSprite2D animatedSprite2D, int shiftY, string spriteFileName, int spriteLine)
	{
		// The frames are edited in place on the sprite's own SpriteFrames, and the same object is
		// returned. Each call duplicates the textures written by the previous call.
		SpriteFrames originalFrames = animatedSprite2D.SpriteFrames;
		
		// Load the sprite file
		Texture2D texture = null;
		// With a null or empty file name no texture is loaded, so each frame keeps its current
		// atlas and only the region moves.
		if (!string.IsNullOrEmpty(spriteFileName))
		{
			string path = "res://assets/vermines/" + spriteFileName;
			texture = GD.Load<Texture2D>(path);
			if (texture == null)
			{
				throw new NullReferenceException("Could not load sprite file: " + path);
			}
		}
		
		// The row offset replaces the region's Y rather than adding to it, so repeated calls on
		// the same frames never accumulate. For example, SpriteLine 2 with a 256-pixel row gives Y
		// = 512.
		int offsetY = spriteLine * shiftY;
		
		// Get the original animation names
		string[] animationNames = originalFrames.GetAnimationNames();
		
		// Replace all frames of the original SpriteFrames with the shifted region
		foreach (string animationName in animationNames)
		{
			int frameCount = originalFrames.GetFrameCount(animationName);
			
			for (int frameIndex = 0; frameIndex < frameCount; frameIndex++)
			{
				// Get the original frame texture (AtlasTexture)
				Texture2D originalFrameTexture = originalFrames.GetFrameTexture(animationName, frameIndex);
				
				// Duplicate the atlas texture with the same region but Y offset
				Texture2D shiftedTexture = (Texture2D)originalFrameTexture.Duplicate();
				
				// Frames that are not AtlasTexture are duplicated and set back unchanged.
				if (shiftedTexture is AtlasTexture atlasTexture)
				{
					// Set the loaded sprite file as the atlas
					if (texture != null)
					{
						atlasTexture.Atlas = texture;
					}
					
					// Copy the original region and set the Y offset
					Vector2 originalRegionPos = atlasTexture.Region.Position;
					atlasTexture.Region = new Rect2(
						originalRegionPos.X,
						offsetY,
						atlasTexture.Region.Size.X,
						atlasTexture.Region.Size.Y
					);
				}
				
				// Replace the frame texture
				originalFrames.SetFrame(animationName, frameIndex, shiftedTexture);
			}
		}
		
		return originalFrames;
	}
	
	/// <summary>
	/// Handles the Sell button pressed event.
	/// Sells the captured vermines of the current vermine ID.
	/// </summary>
	private void OnSellButtonPressed()
	{
		// This sells for the creature currently shown. Saving and refreshing happen only when
		// something was earned.
		int goldEarned = PlayerInfoManager.Instance.SellCapturedVermines(currentVermineId);
		if (goldEarned > 0)
		{
			PlayerInfoManager.Instance.Save();

			// Update display
			UpdateResearchCoinsDisplay();
			// Redrawing the same ID refreshes the captured count and disables Sell once it reaches
			// zero.
			UpdateVermineDisplay(currentVermineId); // This will update the captured count and sell button
		}
	}

	/// <summary>
	/// Handles the next button pressed event.
	/// </summary>
	private void OnNextButtonPressed()
	{
		List<int> vermineIds = VermineRepository.Instance.GetAllIds();
		
		currentVermineId++;
		// This wraps forward over 0..Count-1. With 5 IDs, Next from 4 goes to 0.
		if (currentVermineId >= vermineIds.Count)
		{
			currentVermineId = 0;
		}
		
		UpdateVermineDisplay(currentVermineId);
	}

	/// <summary>
	/// Handles the prev button pressed event.
	/// </summary>
	private void OnPrevButtonPressed()
	{
		List<int> vermineIds = VermineRepository.Instance.GetAllIds();
		
		currentVermineId--;
		// This wraps backward. With 5 IDs, Prev from 0 goes to 4.
		if (currentVermineId < 0)
		{
			currentVermineId = vermineIds.Count - 1;
		}
		
		UpdateVermineDisplay(currentVermineId);
	}
	
	/// <summary>
	/// Handles the back button pressed event.
	/// </summary>
	private void OnBackButtonPressed()
	{
		GetTree().ChangeSceneToFile("res://scenes/main_map.tscn");
	}
}
