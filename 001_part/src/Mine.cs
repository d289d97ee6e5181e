public class Mine : Goods {
	public enumMaterial material;
	public float weight;
	public float quality;
	
	public Mine( enumMaterial _material, float _weight, float _quality ) {
		this.type = enumType.mine;
		this.material = _material;
		this.weight = _weight;
		this.quality = _quality;
	}
	
	public string getName() {
		if( material == enumMaterial.cloth ) return "布の生地";
		if( material == enumMaterial.wood ) return "木材";
		return materials[(int)material].name+"の鉱石";
	}
	public long getPrice() {
		// Price = material price × weight × quality / 100, truncated to int. For example, 40 × 2 ×
		// 50 / 100 = 40.
		return (int)(materials[(int)this.getMaterial()].price*this.getWeight()*this.getQuality()/100f);
	}
}
