/*
 * Loads the DirectX character meshes for one device: a bare body for each sex plus one armour mesh
 * for each sex and armour model.
 */
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

public class XFileCharacterSet {
	public XFileCharacter[] naked;
	/// <summary>
	/// Indexed by sex, then by armour model as 0 cloth, 1 chain, 2 plate, matching the files loaded
	/// below.
	/// </summary>
	public XFileCharacter[,] equip = new XFileCharacter[(int)Character.sexType.len, 3];
	public XFileCharacterSet(Device _device) {
		// Slot 0 holds the male meshes and slot 1 the female ones.
		naked = new XFileCharacter[(int)Character.sexType.len];
		naked[0] = new XFileCharacter(_device, "male/none.x");
		naked[1] = new XFileCharacter(_device, "female/none.x");
		equip[0, 0] = new XFileCharacter(_device, "male/cloth.x");
		equip[0, 1] = new XFileCharacter(_device, "male/chain.x");
		equip[0, 2] = new XFileCharacter(_device, "male/plate.x");
		equip[1, 0] = new XFileCharacter(_device, "female/cloth.x");
		equip[1, 1] = new XFileCharacter(_device, "female/chain.x");
		equip[1, 2] = new XFileCharacter(_device, "female/plate.x");
	}
}
