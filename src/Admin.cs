using Godot;
using System;
using System.Collections.Generic;

public partial class Admin : Node2D
{
    [Export] public Label ApiTestResultLabel { get; set; }
    [Export] public Label OutputTips { get; set; }

    public override void _Ready()
    {
        // Connect to API completion signal
        if (GameStatManager.Instance != null)
        {
            // The callable's long, long, string arguments must match the signal's arguments. A
            // failed connection throws, because without it the test button's label would stay at
            // "Sending test request...".
            Error error = GameStatManager.Instance.Connect(
                GameStatManager.SignalName.ApiRequestCompleted,
                Callable.From<long, long, string>(OnApiRequestCompleted));
            
            if (error != Error.Ok)
            {
                throw new ArgumentException($"Error connecting ApiRequestCompleted signal: {error}");
            }
        }
    }

    private void OnBackButtonPressed()
		{
			GetTree().ChangeSceneToFile("res://scenes/main_map.tscn");
		}

		private void OnResetDataButtonPressed()
		{
			// Falls back to a new manager when no singleton exists, so the reset and save still
			// run.
			var playerInfoManager = PlayerInfoManager.Instance ?? new PlayerInfoManager();
			if (playerInfoManager == null) GD.Print("PlayerInfoManager is null");
			playerInfoManager.Reset();
			GD.Print("Save player data...");
			playerInfoManager.Save();
			GetTree().ChangeSceneToFile("res://scenes/main_map.tscn");
		}
		
		private void OnGetKButtonPressed()
		{
			// Saving right away keeps the added coins if the scene is left without another save.
			PlayerInfoManager.Instance.AddCoins(5000);
			PlayerInfoManager.Instance.Save();
		}
	
		private void OnGoTestRoomButtonPressed()
		{
			// CurrentLevel is set before the level scene is loaded, so the value is already in
			// place when that scene starts.
			GameManager.Instance.CurrentLevel = 99;
			GetTree().ChangeSceneToFile("res://scenes/levels/level_master.tscn");
		}
	
		private void OnGetRewardButtonPressed()
		{
			Random rnd = new Random();
			// The upper bound of Random.Next is exclusive, so with 4 weapons the index is 0 to 3.
			// The same value is passed as both arguments.
			int randomReward = rnd.Next(0, WeaponRepository.Instance.GetWeaponCount());
			GameManager.Instance.LoadRewardScene(randomReward, randomReward);
		}
	
		private void OnSetAdminDataButtonPressed()
		{
			// Test data is set first, then instantiated, then saved. Saving earlier would store
			// data that is not yet complete.
			PlayerInfoManager.Instance.InitializeTestData();
			PlayerInfoManager.Instance.InstantiateStuff();
			PlayerInfoManager.Instance.Save();
		}
		
		private void OnResetIntroButtonPressed()
		{
			PlayerInfoManager.Instance.SetIntroWasPlayed(false);
			PlayerInfoManager.Instance.Save();
			GD.Print("Introduction reset - will play on next main map load");
		}
		
		private void OnUnlockAllVerminesButtonPressed()
		{
			PlayerInfoManager.Instance.UnlockAllVermines();
			PlayerInfoManager.Instance.Save();
		}
		
		private void OnResetCapturedButtonPressed()
		{
			PlayerInfoManager.Instance.ResetCapturedVermines();
			PlayerInfoManager.Instance.Save();
			GD.Print("Captured and discovered vermines data has been reset.");
		}
		
		private void OnTestApiButtonPressed()
		{
			if (ApiTestResultLabel == null)
			{
				throw new NullReferenceException("ApiTestResultLabel is not assigned");
			}
			
			if (GameStatManager.Instance == null)
			{
				ApiTestResultLabel.Text = "Error: GameStatManager.Instance is null";
				return;
			}
			
			ApiTestResultLabel.Text = "Sending test request...";
			
			try
			{
				// Simuler une partie
				GameStatManager.Instance.StartRecord(1); // Level 1
				
				// Simuler des tirs
				for (int i = 0; i < 15; i++)
				{
					GameStatManager.Instance.RegisterShot(0);
				}
				for (int i = 0; i < 23; i++)
				{
					GameStatManager.Instance.RegisterShot(1);
				}
				for (int i = 0; i < 8; i++)
				{
					GameStatManager.Instance.RegisterShot(2);
				}
				for (int i = 0; i < 12; i++)
				{
					GameStatManager.Instance.RegisterShot(5);
				}
				
				// Simuler des dégâts
				GameStatManager.Instance.AddDamages(1500, 0);
				GameStatManager.Instance.AddDamages(2300, 1);
				GameStatManager.Instance.AddDamages(800, 2);
				GameStatManager.Instance.AddDamages(1200, 5);
				
				// Récupérer les IDs existants depuis PlayerInfoManager s'ils existent
				string playerUniqueId = PlayerInfoManager.Instance?.PlayerUniqueId ?? Guid.NewGuid().ToString();
				string gameSaveUniqueId = PlayerInfoManager.Instance?.GameSaveUniqueId ?? Guid.NewGuid().ToString();
				
				// Envoyer les stats batch
				GameStatManager.Instance.SendGameStats(
					gameDuration: 120.5f,
					levelId: 1,             // Level 1
					totalWaves: 10,         // 10 vagues au total
					wavesAchieved: 8,       // 8 vagues atteintes
					enemiesKilled: 150,     // 150 ennemis tués
					difficultyId: 1,        // Difficulté 1
					playerUniqueId: playerUniqueId,
					gameSaveUniqueId: gameSaveUniqueId
				);
				
				// Le résultat sera affiché dans OnApiRequestCompleted
			}
			catch (Exception ex)
			{
				// Only exceptions thrown while building or sending the request land here. The HTTP
				// outcome is reported later by OnApiRequestCompleted.
				ApiTestResultLabel.Text = "Error sending request: " + ex.Message;
			}
		}
		
		// Callback appelé quand la requête API est terminée
		private void OnApiRequestCompleted(long result, long responseCode, string responseBody)
		{
			// A signal callback has no caller to throw to, so it returns quietly instead of
			// throwing as the button handler does.
			if (ApiTestResultLabel == null)
				return;
			
			// The signal carries the enums as long. Casting back gives readable names, for example
			// 200 prints as "Ok (200)".
			HttpRequest.Result resultEnum = (HttpRequest.Result)result;
			HttpClient.ResponseCode responseCodeEnum = (HttpClient.ResponseCode)responseCode;
			
			string message = $"Result: {resultEnum}\n";
			message += $"Response Code: {responseCodeEnum} ({responseCode})\n";
			
			if (!string.IsNullOrEmpty(responseBody))
			{
				message += $"Response Body:\n{responseBody}";
			}
			else
			{
				message += "Response Body: (empty)";
			}
			
			ApiTestResultLabel.Text = message;
		}
		
		private void OnTestTipsDbButtonPressed()
		{
			if (OutputTips == null)
			{
				throw new NullReferenceException("OutputTips label is not assigned");
			}
			
			try
			{
				OutputTips.Text = "Loading tips_db.csv...";
				
				// Throws when the file can't be opened. The catch below shows that message in the
				// label.
				List<string> tips = LoadTipsFromCsv();
				
				if (tips.Count == 0)
				{
					OutputTips.Text = "Success: File accessed, but no tips found in tips_db.csv";
					return;
				}
				
				string outputText = $"Success: Loaded {tips.Count} tip(s) from tips_db.csv\n\n";
				outputText += "Tips:\n";
				outputText += "---\n";
				
				for (int i = 0; i < tips.Count; i++)
				{
					// Each tip is numbered by its position in the list, not by its id column.
					outputText += $"[{i}] {tips[i]}\n";
				}
				
				OutputTips.Text = outputText;
			}
			catch (Exception ex)
			{
				OutputTips.Text = "Error accessing tips_db.csv: " + ex.Message;
			}
		}
		
		private List<string> LoadTipsFromCsv()
		{
			List<string> tips = new List<string>();
			string path = "res://data/tips_db.csv";
			
			// FileAccess.Open returns null on failure instead of throwing.
			var file = FileAccess.Open(path, FileAccess.ModeFlags.Read);
			if (file == null)
			{
				throw new NullReferenceException($"Could not open CSV file: {path}");
			}
			
			try
			{
				// Skip header line (id, tip)
				file.GetLine();
				
				// Parse each line
				while (!file.EofReached())
				{
					string line = file.GetLine();
					// Lines that are blank or only whitespace are skipped.
					if (string.IsNullOrEmpty(line.Trim()))
						continue;
					
					// Parse CSV line, handling quoted values
					string[] parts = ParseCsvLine(line);
					
					// Expected format: id, tip (tip can be quoted)
					if (parts.Length >= 2 && !string.IsNullOrEmpty(parts[1]))
					{
						// Remove quotes from tip if present
						string tip = parts[1].Trim('"');
						// Only the second field is kept. Rows with fewer than two fields or an
						// empty tip are dropped.
						tips.Add(tip);
					}
				}
			}
			finally
			{
				// Closes the file even when parsing throws.
				file.Close();
			}
			
			return tips;
		}
		
		// Simple CSV parser that handles quoted strings
		private string[] ParseCsvLine(string line)
		{
			// Each quote flips inQuotes and is dropped, and commas inside quotes stay in the
			// field. For example, 3,"Hello, world" gives ["3", "Hello, world"]. An empty line
			// gives one empty field.
			List<string> fields = new List<string>();
			bool inQuotes = false;
			string currentField = "";
			
			for (int i = 0; i < line.Length; i++)
			{
				char c = line[i];
				
				if (c == '"')
				{
					inQuotes = !inQuotes;
				}
				else if (c == ',' && !inQuotes)
				{
					fields.Add(currentField);
					currentField = "";
				}
				else
				{
					currentField += c;
				}
			}
			
			// Add the last field
			fields.Add(currentField);
			
			return fields.ToArray();
		}
}
