/*
 * Indices into an NpcFeature's parts, layers and slots, as NpcRepresent names them.
 * Parts: body 0, barb 1 (rows of PartWeapon.tab, up to two objects bound to slots 1 and 2),
 * weapon 2 (rows of PartWing.tab, bound to slot 3), horse 3: the same numbers as NpcFeature's
 * PART_* constants.
 * Layers: 0 is the model layer (1 is the effect layer).
 * Slots (ids in PartSlot.tab): 0-49 belong to the body, 151-200 to the horse; the body rides on
 * horse slot 152, and the body's split slots mark the height root for model effects.
 * Part change: which of a part's two model files is being loaded (1 the main one, 2 the extra).
 */
public enum NpcPartType
{
    def_part_body = 0,
    def_part_barb = 1,
    def_part_weapon = 2,
    def_part_horse = 3,
}

public enum NpcPartLayer
{
    def_layer_default = 0,
}

public enum NpcSlot
{
    slot_body_split_0 = 0,
    slot_body_split_1 = 1,
    slot_body_supper_0 = 152,
}

public enum enumPartChangeType
{
    change_type_part_obj_one = 1,
    change_type_part_obj_two = 2,
}
