/*
 * Represents a food stock counted in days and derives its display name, weight and price from that
 * count.
 */
using System;
using System.Windows.Forms;

public class Food : Goods {

  public const int price = 1000;

  //----------

  public int num;

  //####################################################################################################
  //●コンストラクター

  public Food(int _num) {
    type = enumType.food;
    num = _num;
  }

  //####################################################################################################
  //★名前取得

  public String getName() {
    // Integer division picks the largest unit that fits and drops remainders: 45 days gives 1
    // month, 20 days gives 2 weeks, and 6 days stays as days.
    if(30 <= num) {
      return("食料" + (num / 30) + "ヶ月分");
    } else if(7 <= num) {
      return("食料" + (num / 7) + "週間分");
    }
    return("食料" + num + "日分");
  }

  //####################################################################################################
  //★重量取得

  public float getWeight() {
    // Half a unit of weight per day, so 10 days weigh 5.
    return num * 0.5f;
  }

  //####################################################################################################
  //★金額取得

  public long getPrice() {
    // 1000 per day, so 7 days cost 7000.
    return (long)(Food.price * num);
  }
}
