using System;

/// <summary>
/// The first choice (Local, Remote or AssetBundle), then one two-bit field for each source tried:
/// local (BL), remote (BR) and embed (E), each 1 started, 2 done, 3 failed, so the "2" value is also
/// the field's mask. The named states are the combinations that T70L_AssetUpdater moves on from.
/// </summary>
[Flags]
public enum T70L_UpdateState
{
	Local = 1,
	Remote = 2,
	AssetBundle = 4,

	BL0 = 1 << 3,
	BL1 = 2 << 3,
	BL2 = 3 << 3,

	BR0 = 1 << 5,
	BR1 = 2 << 5,
	BR2 = 3 << 5,

	E0 = 1 << 7,
	E1 = 2 << 7,
	E2 = 3 << 7,

	Complete = 1 << 9,
	Error = 1 << 10,
	CheckStatus = Complete | Error,

	L1 = Local | BL1,
	L1_R1 = L1 | BR1,
	L1_R2 = L1 | BR2,
	L2 = Local | BL2,
	L2_E1 = L2 | E1,
	L2_E1_R1 = L2_E1 | BR1,
	L2_E1_R2 = L2_E1 | BR2,
	L2_E2 = L2 | E2,
	L2_E2_R1 = L2_E2 | BR1,
	L2_E2_R2 = L2_E2 | BR2,

	R1 = Remote | BR1,
	R2 = Remote | BR2,
	T70L_L1 = R2 | BL1,
	T70L_L2 = R2 | BL2,
	T70L_L2_E1 = T70L_L2 | E1,
	T70L_L2_E2 = T70L_L2 | E2
}
