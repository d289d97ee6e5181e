/// <summary>
/// Applies one night's rest to a character. The one-argument sleep() picks the lodging. It is
/// outdoors outside any city and the stored playerSleep for the player. Other characters get home
/// if they have family in the home city, else a room tier set by money thresholds. The two-argument
/// sleep() does the work. Outdoors or in the stable it eats one food unit, or without food it cuts
/// fat, halves mental and may starve. Other lodgings add life by quality and move fat 1% toward a
/// target. Last it restores life, doubled without command, nudges mental, charges the price and
/// clamps money and life.
/// </summary>
public class Sleep
{
    public enum enumType
    {
        none = -1,
        outdoor = 0,
        home,
        stable,
        economy,
        standard,
        sweet,
        royal,
        len,
    }
    public static enumType playerSleep = enumType.outdoor;
    public static bool     playerSex   = false;
    public class Data
    {
        public string     name;
        public int        price;
        public float      quality;
        public float      fat;
        public Data( string _name, int _price, float _quality, float _fat )
        {
            name          = _name;
            price         = _price;
            quality       = _quality;
            fat           = _fat;
        }
    }
    public class DataCollection
    {
        Data[]            data;
        public DataCollection( Data[] _data )
        {
            data          = _data;
        }
        public Data this[int _index]
        {
            get{ return data[_index]; } set{ data[_index] = value; }
        }
        public Data this[enumType _index]
        {
            get{ return data[(int)_index]; } set{ data[(int)_index] = value; }
        }
        public int len
        {
            get{ return data.Length; }
        }
    }
    static public DataCollection  data  = new DataCollection( new Data[]{
        new Data( "野宿",               0,    25, 10 ),
        new Data( "自宅",               0,     0,  0 ),
        new Data( "馬小屋",             0,    10,  0 ),
        new Data( "エコノミールーム", 2500, 37.5f, 10 ),
        new Data( "スタンダードルーム", 5000,  50, 25 ),
        new Data( "スイートルーム",   10000,  75, 50 ),
        new Data( "ロイヤルスイートルーム", 100000, 100, 100 ),
    } );
    static public void sleep( int _id )
    {
        Character character = Character.data[_id];
        enumType   sleepType;
        if( City.getID( character.point ) < 0 ) {
            sleepType    = enumType.outdoor;
        }
        else if( _id != Game.player ) {
            if( character.checkFamily() && City.getID( character.point )
                                         == Home.cityID ) { sleepType = enumType.home;
            }
            else if(  10000000 <= character.money ) sleepType = enumType.royal;
            else if(   1000000 <= character.money ) sleepType = enumType.sweet;
            else if(    100000 <= character.money ) sleepType = enumType.standard;
            else if(     10000 <= character.money ) sleepType = enumType.economy;
            else                                    sleepType = enumType.stable;
        }
        else {
            sleepType = playerSleep;
        }
        sleep( _id, sleepType );
    }
    static public void sleep( int _id, enumType _sleep )
    {
        Character character = Character.data[_id];
        {
            string       msg      = "";
            if( character.leader == Game.player ) {
            if( ( !playerSex  )
             || ( _id != Game.player  &&  _id != Character.data[Game.player].spouse ) ){

            msg                += character.name + " は ";
            if( _sleep != enumType.home ) msg += data[_sleep].name;
            else                          msg += "自宅の" + Home.houses[(int)Home.enumHouse.main][Home.grade[(int)Home.enumHouse.main]].name;
            if( !character.command      ) {
                msg            += " で一日休養した。";
            } else if(  _sleep == enumType.outdoor ) {
                msg            += "した。";
            } else  {
                msg            += " に泊まった。";
            }
            TextBoxLog.writeLine( msg );
            }

        }}
        int        i;
        if( _sleep == enumType.outdoor  ||  _sleep == enumType.stable ) {
            if( 0       <  character.getFoodNum() ) {
                for( i = 0; i < character.goods.len; i++ ) {
                    Goods     goods    = character.goods[i];
                    if( goods != null && goods.type == Goods.enumType.food &&
                                                (((Food)goods).num > 0) ) {
                        ((Food)goods).num--;
                        if( 0 < ((Food)goods).num ) break;
                        character.goods[i] = null;
                        break;
                    }
                }
            } else {
                if( character.leader == Character.data[Game.player].leader )
                    TextBoxLog.writeLine( character.name + " は食事抜きだった。" );
                character.fat           -= 5;
                character.mental        *= 0.5f;
                if( character.fat        <= 0 ) {
                    character.muscle   += character.fat; character.fat = 0;
                }
                else   character.muscle *= 0.9f;
                if( character.muscle     <  0 ) {
                    // 餓死
                    character.life = character.muscle = 0;
                    if( character.leader == Character.data[Game.player].leader ) {
                        TextBoxLog.writeLine( character.name + " は餓死した。" );
                        System.Windows.Forms.MessageBox.Show( character.name + " は餓死しました！",
                            "餓死", System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Warning
                        );
                        if( _id == Game.player ) { Game.die(); return; }
                    }
                    if( character.leader != Character.data[Game.player].leader ) Character.clear( _id );
                    return;
                }
            }
        } else {
            float quality = 0, fat = 0;
            if( _sleep   == enumType.home ) {
                Home.House home= Home.houses[(int)Home.enumHouse.main][Home.grade[(int)Home.enumHouse.main]];
                quality   = home.quality;
                fat       = 25;
            } else {
                Data data  = Sleep.data[_sleep];
                quality    = data.quality;
                fat        = data.fat;
            }
            character.life    += character.getFullPower() * 0.1f * quality / 100;
            if( character.tribe == Character.enumTribe.dwarf ) {
                character.fat += ( (100+fat) / 2 - character.fat ) * 0.01f;
            } else {
                character.fat += ( fat       - character.fat ) * 0.01f;
            }
        }
        float         add          = 1;
        if( !character.command  ) add *= 2.0f;
        character.life    += character.getFullPower() * 0.1f * add;
        if( _sleep               == enumType.home ) {
            character.mental  += ( Home.getCharm()    - character.mental ) * 0.1f;
        } else {
            character.mental  += ( data[_sleep].quality - character.mental ) * 0.1f;
        }
        if( _sleep              != enumType.none ) character.money -= data[_sleep].price;
        if( character.money     <  0 )   character.money  = 0;
        if( character.getFullPower()   <  character.life  )
            character.life      = character.getFullPower();
        if( character.life      <  0 )   character.life  = 0;
        return;
    }
}
