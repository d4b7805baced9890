/*
 * Runs the weapon shop screen: on ready it fills the item grid for the current page, sets the
 * paging buttons and connects each grid child's purchase signal to OnBuyButtonPressed. Paging only
 * switches between page 0 and page 1, reassigning weapon ids to the same grid buttons. A purchase
 * spends coins through PlayerInfoManager, grants one part of the weapon, refreshes the grid,
 * saves, then plays the bought animation on the matching button.
 */
using Godot;
using System;
using System.Linq;

public partial class Shop : Node2D
{
    private GridContainer _itemsGridContainer;
    /// <summary>
    /// Zero-based page index; the paging handlers only ever set it to 0 or 1.
    /// </summary>
    private int _currentPage = 0;

    public override void _Ready()
    {
        _itemsGridContainer = GetNode<GridContainer>("CanvasLayer/UI/Sprite2D/ItemsGridContainer")
                ?? throw new NullReferenceException("ItemsGridContainer not found at 'CanvasLayer/UI/Sprite2D/ItemsGridContainer'");

        UpdateShopItems();
        UpdatePageButtons();


        // Every child of the grid gets connected, so each must expose PressedShopButton; a failed
        // connection logs the error and throws.
        ConnectItemButtonSignals();
    }

    private void ConnectItemButtonSignals()
    {

        foreach (var child in _itemsGridContainer.GetChildren())
        {
            var error = child.Connect(ShopItemButton.SignalName.PressedShopButton, Callable.From<int,int>(OnBuyButtonPressed));
            if (error != Error.Ok)
            {
                GD.PrintErr(error);
                throw new Exception("Error connecting button pressed signal to OnBuyButtonPressed method");
            }
        }
    }

    public void OnNextButtonPressed()
    {
        //Increase page number
        _currentPage = 1;
        UpdateShopItems();
        UpdatePageButtons();

    }

    public void OnPreviousButtonPressed()
    {
        //Decrease page number
        _currentPage = 0;
        UpdateShopItems();
        UpdatePageButtons();
    }

    public void UpdatePageButtons()
    {
        var previousButton = GetNode<TextureButton>("CanvasLayer/UI/PreviousButton") ?? throw new Exception("PreviousButton not found");
        var nextButton = GetNode<TextureButton>("CanvasLayer/UI/NextButton") ?? throw new Exception("NextButton not found");

        // Each button is hidden and disabled on the page it cannot move away from, so page 0 shows
        // only Next and page 1 shows only Previous.
        previousButton.Disabled = _currentPage == 0;
        previousButton.Visible = _currentPage != 0;

        nextButton.Disabled = _currentPage == 1;
        nextButton.Visible = _currentPage != 1;
    }

    public void UpdateShopItems()
    {
        var shopWeapons = _itemsGridContainer.GetChildren();
        // The bound is (page + 1) * 8, but the count check below stops at the number of grid
        // children; with 8 children, page 0 assigns ids 0..7 and page 1 assigns ids 8..15.
        for (int i = 0; i < (_currentPage + 1) * 8; i++)
        {
            
            if (i >= shopWeapons.Count)
            {
                break;
            }

            var shopItem = shopWeapons[i] as ShopItemButton;
            shopItem.WeaponId = i + _currentPage * 8;
            shopItem.UpdateDisplay();
        }
        
    }

    public void UpdateCoinsLabel()
    {
        Label coinsLabel = GetNode<Label>("CanvasLayer/UI/CoinPanel/CoinCountLabel") ?? throw new Exception("CoinsLabel not found");
        coinsLabel.Text = PlayerInfoManager.Instance.Coins.ToString();
    }

    public void OnBackButtonPressed()
    {
        GetTree().ChangeSceneToFile("res://scenes/main_map.tscn");
    }

    public void OnBuyButtonPressed(int cost, int weaponId)
    {

        // The cost comes from the pressed button's signal, so the check uses whatever price that
        // button reported.
        if (PlayerInfoManager.Instance.Coins >= cost)
        {
            PlayerInfoManager.Instance.SubCoins(cost);
            UpdateCoinsLabel();
            PlayerInfoManager.Instance.AddItemPart(weaponId,1);
            // Refreshing before the search below makes the WeaponIds match the current page when
            // the bought button is looked up.
            UpdateShopItems();
            PlayerInfoManager.Instance.Save();

            foreach (var child in _itemsGridContainer.GetChildren())
            {
                if (child is ShopItemButton itemButton)
                {
                    if (itemButton.WeaponId == weaponId)
                    {
                        itemButton.PlayBoughtAnimation();
                        break;
                    }
                }
            }
        }
    }
}
