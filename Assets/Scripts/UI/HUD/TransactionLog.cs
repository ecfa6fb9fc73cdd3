/*
 * Keeps a scrolling log of the player's money movements, grouped under week headers: it subscribes
 * to the player's transaction event in Start, and each nonzero amount becomes a row under the
 * newest header at the top of the list. Weeks eight or more behind the newest one are destroyed
 * together with their rows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TransactionLog : MonoBehaviour
{
	[SerializeField]
	private ItemDate uiItemDateLogPrototype;
	[SerializeField]
	private ItemTransactionLog uiItemTransactionLogPrototype;
	[SerializeField]
	private Transform uiContent;

	private int currentWeek = -1;
	private List<ValueTuple<int, ItemDate, List<ItemTransactionLog>>> weekList = new List<ValueTuple<int, ItemDate, List<ItemTransactionLog>>>();

	void Start()
	{
		WorldView.Instance.Player.OnTransaction += AddLog;
	}

	void OnDestroy()
	{
		if (WorldView.Instance != null && WorldView.Instance.Player != null)
		{
			WorldView.Instance.Player.OnTransaction -= AddLog;
		}
	}

	private void AddLog(long amount, Player.TransactionType type)
	{
		if (amount != 0)
		{
			// Example: 100 seconds at 2 seconds per game day is day 50, which is week 7; the
			// header then takes week/4 for month and that value/12 for year.
			int logWeek = (int)(World.Instance.Time / GameData.Data.RealSecsPerGameDay) / 7;

			if (logWeek != currentWeek)
			{
				while (this.weekList.Count > 0 && logWeek - this.weekList[0].Item1 >= 8)
				{
					Destroy(this.weekList[0].Item2.gameObject);

					foreach (var oldItem in this.weekList[0].Item3)
					{
						Destroy(oldItem.gameObject);
					}

					this.weekList.RemoveAt(0);
				}

				var displayDay = logWeek / 4;
				var year = displayDay / 12;
				var week = logWeek % 4;
				var month = displayDay % 12;

				ItemDate itemDate = Instantiate(this.uiItemDateLogPrototype, this.uiContent);
				itemDate.transform.SetAsFirstSibling();
				itemDate.Setup(year, month, week);

				this.currentWeek = logWeek;
				this.weekList.Add((logWeek, itemDate, new List<ItemTransactionLog> { }));
			}

			ItemTransactionLog item = Instantiate(this.uiItemTransactionLogPrototype, this.uiContent);
			// Index 1 sits just below the header moved to index 0, so the newest rows appear
			// first.
			item.transform.SetSiblingIndex(1);
			item.Setup(amount, type);

			List<ItemTransactionLog> itemList = this.weekList[this.weekList.Count-1].Item3;
			itemList.Add(item);
		}
	}
}
