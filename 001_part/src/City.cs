/*
 * Keeps a fixed table of up to 256 towns, each tied to a city square of the map, with a tribe, a
 * name and two shops (arms and food) whose stock is held in Goods collections. addRandAll fills
 * the table from the map: each tribe from hobbit to goblin gets one randomly chosen square, and
 * the remaining squares become human towns. createRand names and stocks each town. Each day the
 * stock changes in two steps: doCommandAll removes random items from each town once, and
 * advanceDayAll restocks and clears the per-day flag so doCommand can run again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

public class City
{
    public const int len = 256;

    /// <summary>
    /// Shared registry of all towns, addressed by slot index; empty slots hold null.
    /// </summary>
    public static Collection data = new Collection(len);

    /// <summary>
    /// Fixed-size array wrapper whose slots may be null; the indexer adds no checks beyond the
    /// array's own bounds check.
    /// </summary>
    public class Collection
    {
        public City[] data;

        public Collection(int _len)
        {
            data = new City[_len];
        }

        public City this[int _index]
        {
            get
            {
                return data[_index];
            }

            set
            {
                data[_index] = value;
            }
        }

        public int len
        {
            get
            {
                return data.Length;
            }
        }

        /// <summary>
        /// Counts occupied slots by scanning the whole array on every call; for example slots {A,
        /// null, B} give 2.
        /// </summary>
        public int count
        {
            get
            {
                int answer = 0;

                for (int cnt = 0;cnt < data.Length;cnt++)
                {
                    if (data[cnt] != null)
                    {
                        answer++;
                    }
                }

                return answer;
            }
        }
    }

    public string name;
    public Point point;
    public Character.enumTribe tribe;

    /// <summary>
    /// False for a new town, so the first doCommand after creation always runs.
    /// </summary>
    public bool command;

    /// <summary>
    /// One shop for each enumShop value below len, indexed by casting the enum to int; none (-1) is
    /// not a usable index.
    /// </summary>
    public Shop[] shop = new Shop[(int)enumShop.len];

    public City()
    {
        shop[(int)enumShop.arm] = new Shop("武器屋");
        shop[(int)enumShop.food] = new Shop("食料店");
    }

    public enum enumShop
    {
        none = -1,

        arm,
        food,

        len
    }

    public class Shop
    {
        public string name;

        public Goods.Collection goods = new Goods.Collection(Goods.len);

        public Shop(string _name)
        {
            name = _name;

            goods.clear();
        }
    }

    /// <summary>
    /// The name suffix depends on the tribe, and human or any tribe without a case gets the default
    /// suffix. Stock is added through getEmptyID, so items that don't fit in the free slots are
    /// dropped instead of raising an error.
    /// </summary>
    public void createRand(string _name,Point _point,Character.enumTribe _tribe)
    {
        name = _name;

        switch (_tribe)
        {
            case Character.enumTribe.hobbit:
                name += "の集落";
                break;

            case Character.enumTribe.dwarf:
                name += "の村";
                break;

            case Character.enumTribe.elf:
                name += "の里";
                break;

            default:
                name += "の町";
                break;
        }


        point = _point;
        tribe = _tribe;

        {//shop arm
            Goods.Collection goods = shop[(int)enumShop.arm].goods;

            // Next's upper bound is exclusive, so 16 to 31 arms are attempted.
            int len = App.rand.Next(16, 32);

            for (int cnt = 0;cnt < len;cnt++)
            {
                int id = goods.getEmptyID();

                if (0 <= id)
                {
                    goods[id] = Goods.createArmRand(tribe);
                }
            }
        }

        {//shop food
            Goods.Collection goods = shop[(int)enumShop.food].goods;

            // Food is stocked in three batches of 5 to 9 items each, with 1, 7 and 30 passed to
            // Food in turn.
            int len = App.rand.Next(5, 10);

            for (int cnt = 0; cnt < len; cnt++)
            {
                int id = shop[(int)enumShop.food].goods.getEmptyID();

                if (0 <= id)
                {
                    shop[(int)enumShop.food].goods[id] = new Food(1);
                }
            }

            len = App.rand.Next(5, 10);

            for (int cnt = 0; cnt < len; cnt++)
            {
                int id = shop[(int)enumShop.food].goods.getEmptyID();

                if (0 <= id)
                {
                    shop[(int)enumShop.food].goods[id] = new Food(7);
                }
            }

            len = App.rand.Next(5, 10);

            for (int cnt = 0; cnt < len; cnt++)
            {
                int id = shop[(int)enumShop.food].goods.getEmptyID();

                if (0 <= id)
                {
                    shop[(int)enumShop.food].goods[id] = new Food(30);
                }
            }
        }
    }

    /// <summary>
    /// Runs the day's stock turnover at most once per day. The command flag blocks repeat calls
    /// until advanceDay clears it.
    /// </summary>
    public void doCommand()
    {
        if (command)
        {
            return;
        }

        {//shop arm
            Goods.Collection goods = shop[(int)enumShop.arm].goods;

            for (int cnt = 0;cnt < goods.len;cnt++)
            {
                if (goods[cnt] != null)
                {
                    // Each arm item is removed with a 1 in 16 chance.
                    if (App.rand.Next(16) == 0)
                    {
                        goods[cnt] = null;
                    }
                }
            }
        }

        {//shop food
            Goods.Collection goods = shop[(int)enumShop.food].goods;

            for (int cnt = 0;cnt < goods.len;cnt++)
            {
                if (goods[cnt] != null)
                {
                    // Food turns over faster: each item is removed with a 1 in 2 chance.
                    if (App.rand.Next(2) == 0)
                    {
                        goods[cnt] = null;
                    }
                }
            }
        }

        // Set only after both shops are processed, so a second call on the same day returns at the
        // top.
        command = true;
    }

    /// <summary>
    /// Visits every slot and skips nulls; towns already flagged today are left unchanged.
    /// </summary>
    public static void doCommandAll()
    {
        for (int cnt = 0;cnt < data.len;cnt++)
        {
            City city = data[cnt];

            if (city != null)
            {
                city.doCommand();
            }
        }
    }

    public void advanceDay()
    {
        {//shop arm
            Goods.Collection goods = shop[(int)enumShop.arm].goods;

            // Arms restock by at most one item a day, and only while fewer than 16 remain.
            if (goods.count < 16)
            {
                goods[goods.getEmptyID()] = Goods.createArmRand(tribe);
            }
        }

        {//shop food
            Goods.Collection goods = shop[(int)enumShop.food].goods;

            if (goods.count < 16)
            {
                // Draws 0 to 2*(16 - count) new items. For example, with 10 foods left, Next(13)
                // gives 0 to 12, so stock can end above 16.
                int num = App.rand.Next(1 + (16 - goods.count) * 2);

                for (int cnt = 0;cnt < num;cnt++)
                {
                    int price = 0;

                    // Each new food gets 1, 7 or 30 with equal chance, the same values createRand
                    // uses.
                    switch (App.rand.Next(3))
                    {
                        case 0:
                            price = 1;
                            break;

                        case 1:
                            price = 7;
                            break;

                        case 2:
                            price = 30;
                            break;
                    }

                    goods[goods.getEmptyID()] = new Food(price);
                }
            }
        }

        // Clearing the flag here lets doCommand run again for the new day.
        command = false;
    }

    public static void advanceDayAll()
    {
        for (int cnt = 0; cnt < data.len; cnt++)
        {
            City city = data[cnt];

            if (city != null)
            {
                city.advanceDay();
            }
        }
    }

    /// <summary>
    /// Fills data from slot 0 upward and writes over whatever those slots held. The getID check on
    /// each square stops a square from getting a second town, because createRand stores the point
    /// on the new town before the next scan.
    /// </summary>
    public static void addRandAll()
    {
        int id = 0;

        // Relies on enum order: every tribe value from hobbit to goblin inclusive gets one chance
        // at a town.
        for (Character.enumTribe tribe = Character.enumTribe.hobbit;tribe <= Character.enumTribe.goblin;tribe++)
        {
            int[] numList = new int[City.data.len];
            Point[] pointList = new Point[len];

            int pointCnt = 0;

            for (int y = 0;y < Map.size.Height;y++)
            {
                for (int x = 0; x < Map.size.Width; x++)
                {
                    if (Map.map[x,y] == Map.enumSquare.city && City.getID(new Point(x,y)) < 0)
                    {
                        numList[pointCnt] = pointCnt;
                        pointList[pointCnt] = new Point(x, y);

                        pointCnt++;
                    }
                }
            }

            // A tribal town is placed only when at least two free squares exist, so each placement
            // leaves at least one square unclaimed; with a single free square the tribe is
            // skipped.
            if (2 <= pointCnt)
            {
                int num = App.rand.Next(pointCnt);

                data[id] = new City();
                data[id].createRand(NameData.getRandName(), pointList[num], tribe);

                id++;
            }
        }

        // Every city square still unclaimed becomes a human town.
        for (int y = 0; y < Map.size.Height; y++)
        {
            for (int x = 0; x < Map.size.Width; x++)
            {
                if (Map.map[x, y] == Map.enumSquare.city && City.getID(new Point(x, y)) < 0)
                {
                    data[id] = new City();
                    data[id].createRand(NameData.getRandName(), new Point(x, y),Character.enumTribe.human);

                    id++;
                }
            }
        }
    }

    /// <summary>
    /// Gives the same result as data.count.
    /// </summary>
    public static int getCount()
    {
        int answer = 0;

        for (int cnt = 0; cnt < data.len; cnt++)
        {
            if (data[cnt] != null)
            {
                answer++;
            }
        }

        return answer;
    }

    /// <summary>
    /// Returns the lowest null slot, or -1 when all slots are taken.
    /// </summary>
    public static int getEmptyID()
    {
        for (int cnt = 0; cnt < data.len; cnt++)
        {
            if (data[cnt] == null)
            {
                return cnt;
            }
        }

        return -1;
    }

    /// <summary>
    /// Point equality compares X and Y, so this returns the lowest slot whose town sits on that
    /// square, or -1 if none does.
    /// </summary>
    public static int getID(Point point)
    {

        for (int cnt = 0; cnt < data.len; cnt++)
        {
            if (data[cnt] != null && point == data[cnt].point)
            {
                return cnt;
            }
        }

        return -1;
    }
}
