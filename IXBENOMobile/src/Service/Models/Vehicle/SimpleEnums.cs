/*
 * Option lists for vehicle inspection entries: yes/no answers, exterior panels and areas, interior
 * areas, mechanical faults and their groups, interior and exterior states, damage kinds and an
 * on/off status.
 */
namespace IXBENO.Mobile.Service.Models.Vehicle
{
	/// <summary>
	/// No is 0, so a default-initialized value reads as No rather than NotChosen, which is -1.
	/// </summary>
	public enum YesNoNAEnum
	{
		Yes = 1,
		No = 0,
		NA = 2,
		NotChosen = -1
	}

	/// <summary>
	/// Each name starts with the MobileInspectionExteriorType area it belongs to. Values follow
	/// declaration order from 0, so inserting a member renumbers those after it.
	/// </summary>
	public enum MobileInspectionExteriorSubType
	{
		Drivers_Side_Front_Door,
		Drivers_Side_Front_Quarter_Panel,
		Drivers_Side_Glass,
		Drivers_Side_Rear_Door,
		Drivers_Side_Rear_Quarter,
		Drivers_Side_Rocker_Panel,
		Front_Bumper,
		Front_Windshield,
		Front_Hood,
		Passenger_Side_Front_Door,
		Passenger_Side_Front_Quarter_Panel,
		Passenger_Side_Glass,
		Passenger_Side_Rear_Door,
		Passenger_Side_Rear_Quarter,
		Passenger_Side_Rocker_Panel,
		Rear_Bumper,
		Rear_Glass,
		Rear_Trunk_Lid,
		Roof,
	}

	public enum MobileInspectionExteriorType
	{
		Drivers_Side,
		Passenger_Side,
		Front,
		Rear,
		Roof
	}

	public enum MobileInspectionInteriorType
	{
		Upholstery_Front,
		Upholstery_Rear,
		Carpet_Front,
		Carpet_Rear,
		Dashboard,
		Trim,
		Seats
	}

	/// <summary>
	/// Each name starts with a MobileInspectionMechanicalType group name. Members from
	/// Exhaust_Catalytic_Converter on sit after the grouped run, so a group's values are not
	/// contiguous: Exhaust_Noisy is 21 and Exhaust_Leaking 79.
	/// </summary>
	public enum MobileInspectionMechanicalConditionType
	{
		Engine_Knocking,
		Engine_Tapping,
		Engine_Belt_Noisy,
		Engine_Leaking,
		Engine_Wont_Start_Seized,
		Engine_Has_Been_Replaced,
		Engine_Runs_Rough,
		Engine_Manifold_Noisy,
		Engine_Manifold_Leaking,
		Transmission_Slipping,
		Transmission_Noisy,
		Transmission_Improper_Shifting,
		Drivetrain_Noisy,
		Drivetrain_4x4_Not_Working,
		Drivetrain_4x4_Doesnt_Engage,
		Drivetrain_4x4_Harsh_To_Engage,
		Drivetrain_Rear_Differential_Noisy,
		Clutch_Slipping,
		Clutch_Chatters,
		Clutch_Hard_To_Engage,
		Clutch_Soft,
		Exhaust_Noisy,
		Exhaust_Custom,
		Exhaust_Loose,
		Brakes_Worn,
		Brakes_Soft,
		Brakes_Grabbing,
		Brakes_Warped,
		Brakes_Pulsating,
		Tires_Worn,
		Tires_Need_replacing,
		Tires_Uneven_Wear,
		Tires_Cupped,
		Rims_Damaged,
		Rims_Dented,
		Rims_Peeling,
		Rims_Corroded,
		Rims_Cover_Missing,
		Rims_Spare_Missing,
		Steering_Suspension_Pulls,
		Steering_Suspension_Bouncing,
		Steering_Suspension_Clunking,
		Steering_Suspension_Steering_Tight,
		Steering_Suspension_Steering_Loose,
		Steering_Suspension_Noisy,
		Lighting_Broken,
		Lighting_Daytime_Running_Lights_Not_Working,
		Lighting_Moisture_In_Housing,
		Lighting_Case_Cracked,
		Lighting_Glass_Plastic_Cracked,
		A_C_Doesnt_Blow_Cold,
		A_C_Compressor_Doesnt_Work,
		Service_Lights_Engine_Light_On,
		Service_Lights_ABS_Light_On,
		Service_Lights_Service_Light_On,
		Service_Lights_Airbag_Light_On,
		Service_Lights_4x4_Light_On,
		Power_Group_Window_Stuck,
		Power_Group_Locks_Stuck,
		Power_Group_Mirror_Stuck,
		Power_Group_Remote_Lock_Doesnt_Work,
		Exhaust_Catalytic_Converter,
		Tires_Mis_Matched,
		Tires_Snow,
		Tires_All_Season,
		Tires_Both,
		Tires_Pass_safety,
		Engine_Other,
		Transmission_Other,
		Drivetrain_Other,
		Clutch_Other,
		Brakes_Other,
		Tires_Other,
		Rims_Other,
		Steering_Suspension_Other,
		Lighting_Other,
		A_C_Other,
		Service_Lights_Other,
		Power_Group_Other,
		Exhaust_Leaking,
		Exhaust_Other,
		Tires_New,
		Tires_Lot_ready_ready_for_retail

	}

	public enum MobileInspectionMechanicalType
	{
		Engine,
		Transmission,
		Drivetrain,
		Clutch,
		Exhaust,
		Brakes,
		Tires,
		Rims,
		Steering_Suspension,
		Lighting,
		A_C,
		Service_Lights,
		Power_Group
	}

	/// <summary>
	/// Same order as MobileInteriorIssueStatus, so the two line up value for value from Clean at 0
	/// to the major repair member at 3.
	/// </summary>
	public enum MobileInteriorStateTypes
	{
		Clean,
		Excessively_dirty,
		Minor_repair,
		Major_repair
	}

	public enum MobileInteriorIssueStatus
	{
		Clean,
		Stained,
		MinorRepair,
		MajorRepair
	}

	public enum MobileExteriorStateTypes
	{
		Clean,
		Lot_repair,
		Body_shop_repair
	}

	/// <summary>
	/// MobileExteriorReconditioningStatus repeats these members in the same order, so equal names
	/// share equal values.
	/// </summary>
	public enum MobileExteriorDamageTypes
	{
		Chip,
		Dent,
		Scratch,
		Rust,
		Other
	}

	public enum MobileExteriorReconditioningStatus
	{
		Chip,
		Dent,
		Scratch,
		Rust,
		Other
	}

	/// <summary>
	/// Matches MobileExteriorStateTypes position for position, values 0 to 2.
	/// </summary>
	public enum MobileExteriorIssueStatus
	{
		Clean,
		LotRepair,
		BodyShopRepair
	}

	public enum MobileGeneralStatus
	{
		Enabled,
		Disabled
	}
}
