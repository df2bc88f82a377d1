using System;
using System.Collections.Generic;
using DriftwoodIsland.Logic;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	public class Person : Base
	{
		public Amount Energy = new Amount();
		public List<Skill> Skills = new List<Skill>();
		/// <summary>
		/// The span of the person's current work; Work.Cancel clears it.
		/// </summary>
		public DateTime WorkStart;
		public DateTime WorkEnd;

		public Skill FindSkill(SkillType type)
		{
			return Skills.Find(skill => skill.Type == type);
		}

		public bool IsBusy()
		{
			return Work.IsProducing(this, Hourglass.ProjectedNow);
		}

		/// <summary>
		/// Energy stays at most at its max unless allowOverflow.
		/// </summary>
		public void Add(EnergyModifier modifier, bool allowOverflow)
		{
			Energy.Current += modifier.Current;
			if (!allowOverflow)
			{
				Energy.Current = Mathf.Min(Energy.Current, Energy.Max);
			}
			Debug.Log(string.Format("{0} energy {1}", Id, Energy.Current));
		}

		public void Add(SkillModifier modifier)
		{
			var skill = FindSkill(modifier.Type);
			if (skill == null)
			{
				Skills.Add(skill = new Skill { Type = modifier.Type });
			}
			skill.Current += modifier.Current;
			Debug.Log(string.Format("{0} {1} {2}", Id, modifier.Type, skill.Current));
		}
	}
}
