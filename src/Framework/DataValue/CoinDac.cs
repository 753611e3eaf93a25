/*
 * Coin lists and operations for a user: paged exchangeable and non-exchangeable lists, per-shop
 * exchange history, exchanging setMin for coins, and spending coins verified by shop password or
 * by beacon. Write methods return the procedure's ResultCode and pass totals back through out
 * arguments.
 */
using System.Data;
using Velveria.Framework.Common;

namespace Velveria.Framework.DataValue.Coin
{
    public class CoinDac
    {
        public DataTable usp_Web_Get_ExchangeableCoin_List(int u_idx, int page, out int totalpage)
        {
            // Page registers p_totalpage itself, so only the inputs are added here.
            return new SqlHelper("usp_Web_Get_ExchangeableCoin_List").In("u_idx", u_idx).In("page", page).Page(out totalpage);
        }

        public DataTable usp_Web_Get_NonExchangeableCoin_List(int u_idx, int page, out int totalpage)
        {
            return new SqlHelper("usp_Web_Get_NonExchangeableCoin_List").In("u_idx", u_idx).In("page", page).Page(out totalpage);
        }

        public DataTable usp_Web_Get_ExchangeableCoin_History(int u_idx, int shop_idx)
        {
            return new SqlHelper("usp_Web_Get_ExchangeableCoin_History").In("u_idx", u_idx).In("shop_idx", shop_idx).Table();
        }

        public int Usp_Web_Set_Coin_Exchange(int u_idx, int shop_idx, int setMin, out int exchangeCoin, out int totalCoin)
        {
            var sp = new SqlHelper("Usp_Web_Set_Coin_Exchange").In("u_idx", u_idx).In("shop_idx", shop_idx).In("setMin", setMin)
                .Out("exchangeCoin").Out("totalCoin").Out("ResultCode");
            // Run returns ResultCode. exchangeCoin and totalCoin are read after it and read as 0
            // if the procedure leaves them NULL.
            int result = sp.Run();
            exchangeCoin = sp.Int("exchangeCoin");
            totalCoin = sp.Int("totalCoin");
            return result;
        }

        public int Usp_Web_Set_Coin_Use_password(int u_idx, int shop_idx, string shop_password, int setCoin, out int totalCoin)
        {
            var sp = new SqlHelper("Usp_Web_Set_Coin_Use_password").In("u_idx", u_idx).In("shop_idx", shop_idx).In("shop_password", shop_password).In("setCoin", setCoin)
                .Out("totalCoin").Out("ResultCode");
            int result = sp.Run();
            totalCoin = sp.Int("totalCoin");
            return result;
        }

        public int Usp_Web_Set_Coin_Use_Beacon(int u_idx, int shop_idx, string beacon_uuid, string beacon_major, string beacon_minor, int setCoin, out int totalCoin)
        {
            // Sends the beacon's uuid, major and minor where the password variant sends
            // shop_password; the rest of the call is the same.
            var sp = new SqlHelper("Usp_Web_Set_Coin_Use_Beacon").In("u_idx", u_idx).In("shop_idx", shop_idx)
                .In("beacon_uuid", beacon_uuid).In("beacon_major", beacon_major).In("beacon_minor", beacon_minor).In("setCoin", setCoin)
                .Out("totalCoin").Out("ResultCode");
            int result = sp.Run();
            totalCoin = sp.Int("totalCoin");
            return result;
        }
    }
}
