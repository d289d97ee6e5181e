/*
 * Loads the ear, hair, mustache, weapon and shield meshes once for a given Direct3D device and
 * keeps them in a jagged array indexed first by meshType and then by variant number.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

public class MyMeshSet {

  //####################################################################################################
  //●enum

  public enum meshType {

    ear,
    hair,
    mustache,
    weapon,
    shield,
    len,
  }

  //####################################################################################################
  //●フィールド

  //────────────────────────────────────────
  //○

  public MyMesh[][] myMesh;

  //####################################################################################################
  //★コンストラクタ

  public MyMeshSet(Device _device) {
    // Row order must match meshType, and the order inside each row fixes the variant numbers, so
    // myMesh[(int)meshType.weapon][2] is weapon/axe.x. Rows have 3, 3, 3, 7 and 2 entries, so a
    // variant index that works for weapons can be out of range for shields.
    myMesh = new MyMesh[(int)meshType.len][] {
       new MyMesh[] {
        new MyMesh(_device, "ear/normal.x"),
        new MyMesh(_device, "ear/elf.x"),
        new MyMesh(_device, "ear/horns.x")},
       new MyMesh[] {
        new MyMesh(_device, "hair/short.x"),
        new MyMesh(_device, "hair/normal.x"),
        new MyMesh(_device, "hair/long.x")},
      new MyMesh[] {
        new MyMesh(_device, "mustache/short.x"),
        new MyMesh(_device, "mustache/normal.x"),
        new MyMesh(_device, "mustache/long.x")},
      new MyMesh[] {
        new MyMesh(_device, "weapon/knife.x"),
        new MyMesh(_device, "weapon/sword.x"),
        new MyMesh(_device, "weapon/axe.x"),
        new MyMesh(_device, "weapon/mace.x"),
        new MyMesh(_device, "weapon/balrog.x"),
        new MyMesh(_device, "weapon/bow.x"),
        new MyMesh(_device, "weapon/wand.x")},
      new MyMesh[] {
        new MyMesh(_device, "shield/small.x"),
        new MyMesh(_device, "shield/iron.x")}
    };
  }
}
