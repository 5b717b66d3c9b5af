/*
 * Per-level counters for play, bonuses and money, filled by gameplay code such as SuperBonus.Boom.
 */
namespace Match3
{
	public class LevelStatistic
	{
		public int bonuses_created = 0;
		public int bonuses_exploded = 0;
		public int super_bonuses_created = 0;
		public int super_bonuses_exploded = 0;
		public float total_super_bonus_value = 0;
		public int super_bonuses_double_exploded = 0;


		public bool is_by_time = false;
		public int seconds_or_steps_total = 0;
		public int seconds_or_steps = 0;
		public int count_additional_steps_or_time = 0;
		public int count_hammer_usages = 0;
		public int count_matches = 0;
		public int start_with_bonuses = 0;

		public float game_time = 0;
		public bool is_win = false;

		public int money = 0;
		public int money_by_stars = 0;
		public int money_by_left_time_or_steps = 0;
		/// <summary>
		/// totalMoney is computed rather than stored, for example 100 + 30 + 20 = 150. It and the
		/// two reference properties are marked NotSerialize.
		/// </summary>
		[NotSerialize]
		public int totalMoney { get { return money + money_by_stars + money_by_left_time_or_steps; } }

		[NotSerialize]
		public ServerLevelInfo levelInfo { get; set; }
		[NotSerialize]
		public LevelData levelData { get; set; }
	}
}
