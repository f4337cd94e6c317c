using UnityEngine;
using Xunit;

public class ShopJobTests
{
    static int Caps(PlayerManager pm)
    {
        return pm.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.CREDITS).Amount;
    }

    // M1: the caps store's pack is bought with real money: the store answers unpaid and nothing is granted;
    // a purchase the store completes (the test's own call) is still refused by the server's validation.
    [Fact]
    public void CapsPackIsUnpaidAndGrantsNothing()
    {
        Servers.Fresh("caps");
        Servers.NewProcess();
        PlayerManager pm = Servers.Boot();
        int caps = Caps(pm);
        Commands.Run("click ButtonBuyCaps");
        UILabel name = GameObject.Find("ButtonCAPS01/Label").GetComponent<UILabel>();
        Assert.True(Servers.RunUntil(() => name.text == "caps01"), Servers.LogText);
        Commands.Run("click ButtonCAPS01");
        Assert.True(Servers.RunUntil(() => Servers.LogText.Contains("Purchase failed: unpaid")), Servers.LogText);
        GoogleIAB.TestCompletePurchase("caps01", "order-1", "token-1", "signature");
        try
        {
            Assert.True(Servers.RunUntil(() => Servers.LogText.Contains("purchaseSucceededEvent caps01")), Servers.LogText);
            Servers.RunUntil(() => false, 2f);
            Assert.Equal(caps, Caps(pm));
        }
        finally
        {
            GoogleIAB.consumeProduct("caps01"); // the store's account is this test's alone
        }
    }

    // M3: Options → type the code and submit it: the server's coupon item is granted (an XP boost) and consumed.
    [Fact]
    public void RedeemedCouponGrantsItsItem()
    {
        Servers.Fresh("coupon");
        Servers.NewProcess();
        Servers.Boot();
        Commands.Run("click ButtonOptions");
        Commands.Run("type InputCode WELCOME");
        Assert.True(Servers.RunUntil(() => ExperienceManager.CurrentMultiplier > 1f), Servers.LogText);
        Assert.Equal(1.5f, ExperienceManager.CurrentMultiplier);
    }

    // M4: the XP boost button spends its caps and doubles experience.
    [Fact]
    public void XPBoostSpendsCapsAndDoublesExperience()
    {
        Servers.Fresh("boost");
        Servers.NewProcess();
        PlayerManager pm = Servers.Boot();
        int caps = Caps(pm);
        Commands.Run("click ButtonXPBoost");
        Assert.Equal(caps - 50, Caps(pm));
        Assert.Equal(2f, ExperienceManager.CurrentMultiplier);
    }

    // N2: the options panel's music slider sets the volume, kept on the device when the panel closes.
    [Fact]
    public void OptionsVolumeIsKeptWhenThePanelCloses()
    {
        Servers.Fresh("volume");
        Servers.NewProcess();
        Servers.Boot();
        Commands.Run("click ButtonOptions");
        Commands.Run("slide VolumeMUSIC 0.25");
        Commands.Run("click OptionsPanel/ButtonClose");
        Assert.True(Servers.RunUntil(() => GameObject.Find("OptionsPanel") == null), Servers.LogText);
        Assert.Equal(0.25f, PlayerPrefs.GetFloat("volume_MUSIC", 1f));
    }
}
