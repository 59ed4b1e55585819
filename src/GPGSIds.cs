/// <summary>
/// Gathers achievement identifiers as public string constants on a static class, so callers refer
/// to a field name instead of retyping the text. Each value is the field name in upper case with
/// "achievement_" replaced by "ACHIEVEMENT_ID_", for example achievement_one_more becomes
/// "ACHIEVEMENT_ID_ONE_MORE". The class holds no state and has no methods or required order of use.
/// Because the fields are const, their values are compiled into every caller, so any code that
/// references them must be rebuilt after a value changes.
/// </summary>
public static class GPGSIds
{
    /// <summary>
    /// The fields are not in any meaningful order, so a new identifier can go anywhere, but its
    /// value should follow the same upper-case naming pattern as the others.
    /// </summary>
    public const string achievement_just_look_at_it = "ACHIEVEMENT_ID_JUST_LOOK_AT_IT";
    public const string achievement_would_you_look_at_this = "ACHIEVEMENT_ID_WOULD_YOU_LOOK_AT_THIS";
    public const string achievement_learn_to_fly = "ACHIEVEMENT_ID_LEARN_TO_FLY";
    /// <summary>
    /// Fields for finishing user-made levels come in four counts (50, 100, 500 and 1000) that are
    /// spread through the class rather than kept together. Search for every "usermade" field before
    /// changing a tier.
    /// </summary>
    public const string achievement_finish_1000_usermade_levels = "ACHIEVEMENT_ID_FINISH_1000_USERMADE_LEVELS";
    public const string achievement_stoppie_for_5_minutes = "ACHIEVEMENT_ID_STOPPIE_FOR_5_MINUTES";
    public const string achievement_the_more_pixels_the_better = "ACHIEVEMENT_ID_THE_MORE_PIXELS_THE_BETTER";
    public const string achievement_im_getting_used_to_it = "ACHIEVEMENT_ID_IM_GETTING_USED_TO_IT";
    /// <summary>
    /// The field name and its value keep the same unusual spelling, so references must use
    /// "aaaandcut" exactly as written.
    /// </summary>
    public const string achievement_aaaandcut = "ACHIEVEMENT_ID_AAAANDCUT";
    public const string achievement_now_it_hurts = "ACHIEVEMENT_ID_NOW_IT_HURTS";
    public const string achievement_speed_is_the_key = "ACHIEVEMENT_ID_SPEED_IS_THE_KEY";
    public const string achievement_stoppie_for_50_minutes = "ACHIEVEMENT_ID_STOPPIE_FOR_50_MINUTES";
    public const string achievement_now_im_developer_too = "ACHIEVEMENT_ID_NOW_IM_DEVELOPER_TOO";
    public const string achievement_look_mum_no_hands = "ACHIEVEMENT_ID_LOOK_MUM_NO_HANDS";
    public const string achievement_the_beginning = "ACHIEVEMENT_ID_THE_BEGINNING";
    public const string achievement_moviemaker = "ACHIEVEMENT_ID_MOVIEMAKER";
    public const string achievement_one_more = "ACHIEVEMENT_ID_ONE_MORE";
    public const string achievement_i_believe_i_can_fly = "ACHIEVEMENT_ID_I_BELIEVE_I_CAN_FLY";
    public const string achievement_yes_i_did_it = "ACHIEVEMENT_ID_YES_I_DID_IT";
    public const string achievement_cant_get_enough = "ACHIEVEMENT_ID_CANT_GET_ENOUGH";
    public const string achievement_got_new_wheelz = "ACHIEVEMENT_ID_GOT_NEW_WHEELZ";
    public const string achievement_being_creative = "ACHIEVEMENT_ID_BEING_CREATIVE";
    public const string achievement_its_just_a_scratch = "ACHIEVEMENT_ID_ITS_JUST_A_SCRATCH";
    public const string achievement_perform_500_front_flips = "ACHIEVEMENT_ID_PERFORM_500_FRONT_FLIPS";
    public const string achievement_it_was_easy = "ACHIEVEMENT_ID_IT_WAS_EASY";
    public const string achievement_perform_250_back_flips = "ACHIEVEMENT_ID_PERFORM_250_BACK_FLIPS";
    public const string achievement_perform_1000_front_flips = "ACHIEVEMENT_ID_PERFORM_1000_FRONT_FLIPS";
    public const string achievement_smoking_kills = "ACHIEVEMENT_ID_SMOKING_KILLS";
    public const string achievement_finish_100_usermade_levels = "ACHIEVEMENT_ID_FINISH_100_USERMADE_LEVELS";
    public const string achievement_perform_2000_front_flips = "ACHIEVEMENT_ID_PERFORM_2000_FRONT_FLIPS";
    public const string achievement_now_my_brain_is_overloaded = "ACHIEVEMENT_ID_NOW_MY_BRAIN_IS_OVERLOADED";
    public const string achievement_im_loving_it = "ACHIEVEMENT_ID_IM_LOVING_IT";
    public const string achievement_perform_750_back_flips = "ACHIEVEMENT_ID_PERFORM_750_BACK_FLIPS";
    public const string achievement_perform_1500_back_flips = "ACHIEVEMENT_ID_PERFORM_1500_BACK_FLIPS";
    public const string achievement_wheelie_for_45_minutes = "ACHIEVEMENT_ID_WHEELIE_FOR_45_MINUTES";
    public const string achievement_finish_500_usermade_levels = "ACHIEVEMENT_ID_FINISH_500_USERMADE_LEVELS";
    public const string achievement_wheelie_for_1_hour = "ACHIEVEMENT_ID_WHEELIE_FOR_1_HOUR";
    public const string achievement_like_a_bird = "ACHIEVEMENT_ID_LIKE_A_BIRD";
    public const string achievement_neighbor_is_that_you = "ACHIEVEMENT_ID_NEIGHBOR_IS_THAT_YOU";
    public const string achievement_my_2_cents = "ACHIEVEMENT_ID_MY_2_CENTS";
    public const string achievement_perform_3000_back_flips = "ACHIEVEMENT_ID_PERFORM_3000_BACK_FLIPS";
    public const string achievement_bonebreaker = "ACHIEVEMENT_ID_BONEBREAKER";
    public const string achievement_full_xray = "ACHIEVEMENT_ID_FULL_XRAY";
    public const string achievement_wheelie_for_15_minutes = "ACHIEVEMENT_ID_WHEELIE_FOR_15_MINUTES";
    public const string achievement_one_more_horse_power = "ACHIEVEMENT_ID_ONE_MORE_HORSE_POWER";
    public const string achievement_finish_50_usermade_levels = "ACHIEVEMENT_ID_FINISH_50_USERMADE_LEVELS";
    public const string achievement_best_game_ever = "ACHIEVEMENT_ID_BEST_GAME_EVER";
    public const string achievement_why_so_funny = "ACHIEVEMENT_ID_WHY_SO_FUNNY";
    public const string achievement_stoppie_for_25_minutes = "ACHIEVEMENT_ID_STOPPIE_FOR_25_MINUTES";
    public const string achievement_game_of_knights = "ACHIEVEMENT_ID_GAME_OF_KNIGHTS";
    /// <summary>
    /// As the last field it is followed only by the closing brace, so a new constant can be added
    /// after it without changing any other line.
    /// </summary>
    public const string achievement_perform_100_front_flips = "ACHIEVEMENT_ID_PERFORM_100_FRONT_FLIPS";
}
