/*
 * Models a shield as a size model plus a material, with quality scaling its parry and price. Name,
 * weight and price combine the shared Goods material table with the models table below, and both
 * tables are indexed by casting the enums.
 */
using System;

public class Shield : Goods
{
    /// <summary>
    /// Row order must follow enumModel: small = 0 and normal = 1 index this array directly, and len
    /// equals its length.
    /// </summary>
    static public Model[] models    = new Model[]
    {
        new Model( "小盾",    2.0f,  50.0f ),
        new Model( "盾",      5.0f, 100.0f ),
    };
    public enum enumModel
    {
        none   = -1,
        small  = 0,
        normal,
        len,
    }
    public class Model
    {
        public string   name;
        public float    weight;
        public float    parry;
        public Model( string _name, float _weight, float _parry )
        {
            name  = _name;
            weight= _weight;
            parry = _parry;
        }
    }
    public enumModel model;
    public Goods.enumMaterial material;
    public float quality;
    public string getName()
    {
        return Goods.materials[(int)material].name + "の" + models[(int)model].name;
    }
    public float getWeight()
    {
        return Goods.materials[(int)material].weight * models[(int)model].weight;
    }
    public long  getPrice()
    {
        Shield me = this;
        // Base is material price × weight × 2. Quality 30 gives base/2 + 0.3·base = 0.8·base, and
        // quality 60 gives base + base·100/100 = 2·base. The result is cast to int and then
        // rounded down to a multiple of 100, so 1234.5 becomes 1200.
        float basePrice = Goods.materials[(int)me.material].price * me.getWeight() * 2;
        if( me.quality < 50 )   basePrice = basePrice / 2  +  basePrice * me.quality / 100;
        else                    basePrice = basePrice      +  basePrice * (float)System.Math.Pow( me.quality - 50 , 2 ) / 100;
        return (int)basePrice / 100 * 100;
    }
    public float getParry()
    {
        // Parry scales linearly with quality, so a model with parry 100 at quality 50 gives 50.
        return models[(int)model].parry * quality / 100;
    }
    public Shield( Shield.enumModel _model, Goods.enumMaterial _material, float _quality )
    {
        type    = enumType.shield;
        model   = _model;
        material= _material;
        quality = _quality;
    }
    public Shield( Shield _shield )
    {
        type    = _shield.type;
        model   = _shield.model;
        material= _shield.material;
        quality = _shield.quality;
    }
}
