/*
 * Runs start-up as one coroutine, a frame after Start. The order matters: the clock is checked
 * first, then the services and settings are joined, and the language is set before Collection.Load
 * so that names are localized in it. Only then are the game flags raised and listeners told, and
 * the shop and billing follow once the data is loaded.
 */
using System.Collections;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;

namespace DriftwoodIsland
{
	/// <summary>
	/// The start: once every script of the scene has started, joins the game's parts in order.
	/// </summary>
	public class Loader : MonoBehaviour
	{
		public static Loader Instance { get; private set; }

		void Awake()
		{
			Instance = this;
		}

		IEnumerator Start()
		{
			yield return null;

			var playfab = new PlayfabConnection();
			Hourglass.Check(playfab.ServerTime);
			Debug.Log("clock checked: " + Hourglass.ProjectedNow.ToString("u"));

			SocialManager.Register(playfab, new KongregateConnection((product, verified) => BillingManager.instance.OnVerifyReceipt((BillingProduct)product, verified)));
			GlobalSettings.ParsePlayfab(PlayfabConnection.TitleData);
			AnalyticsManager.Init(Kongregate.Analytics.Instance);

			Localization.SetLanguage(Localization.GetLocale());
			Debug.Log("language: " + Localization.currentCode);

			Collection.Load();
			Debug.Log("game data loaded: " + Collection.GameData.Objects.Count + " objects");

			Game.IsLoaded = true;
			Game.IsReady = true;
			Debug.Log("game ready");
			Game.OnGameChanged.Invoke(true);

			ShopManager.instance.Load();
			BillingManager.instance.TryToRedeem();
		}
	}
}
