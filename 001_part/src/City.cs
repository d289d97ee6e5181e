using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

public class City
{
    /// <summary>
    /// Capacity of the shared city table; addRandAll fills it from slot 0 upward.
    /// </summary>
    public const int len = 256;

    public static Collection data = new Collection(len);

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
        /// Counts occupied slots by scanning the whole array, so the cost is always len, however
        /// many cities exist.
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

    public bool command;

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
    /// Builds a city and stocks both shops. The place-name suffix depends on tribe, and any tribe
    /// not listed gets the town suffix.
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

            // Next's upper bound is exclusive, so this asks for 16 to 31 weapons. A request that
            // finds no empty slot is skipped.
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

            // Each of the three food tiers (1, 7 and 30) gets 5 to 9 items. When the collection is
            // full, the extra items are dropped.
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
                    // Each weapon has a 1 in 16 chance of leaving stock per day.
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
                    // Each food item has a 1 in 2 chance of leaving, so food turns over much
                    // faster than weapons.
                    if (App.rand.Next(2) == 0)
                    {
                        goods[cnt] = null;
                    }
                }
            }
        }

        command = true;
    }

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

    /// <summary>
    /// Daily restock. It also clears the command flag so that doCommand can run again on the new
    /// day.
    /// </summary>
    public void advanceDay()
    {
        {//shop arm
            Goods.Collection goods = shop[(int)enumShop.arm].goods;

            // Weapons grow by at most one item a day, and only while fewer than 16 are stocked.
            if (goods.count < 16)
            {
                goods[goods.getEmptyID()] = Goods.createArmRand(tribe);
            }
        }

        {//shop food
            Goods.Collection goods = shop[(int)enumShop.food].goods;

            if (goods.count < 16)
            {
                // Adds 0 to 2*(16-count) food items. For example, with 10 items left this is
                // Next(13), giving 0 to 12 new items.
                int num = App.rand.Next(1 + (16 - goods.count) * 2);

                for (int cnt = 0;cnt < num;cnt++)
                {
                    int price = 0;

                    // Each new food item picks one of the three price tiers with equal chance.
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
    /// Places one city for each tribe from hobbit to goblin on a random city square that no city
    /// holds yet. Every city square still free after that becomes a human city.
    /// </summary>
    public static void addRandAll()
    {
        int id = 0;

        // This relies on hobbit..goblin being contiguous in the tribe enum.
        for (Character.enumTribe tribe = Character.enumTribe.hobbit;tribe <= Character.enumTribe.goblin;tribe++)
        {
            int[] numList = new int[City.data.len];
            Point[] pointList = new Point[len];

            int pointCnt = 0;

            for (int y = 0;y < Map.size.Height;y++)
            {
                for (int x = 0; x < Map.size.Width; x++)
                {
                    // getID < 0 means no city occupies the square yet, so squares taken by earlier
                    // tribes are left out.
                    if (Map.map[x,y] == Map.enumSquare.city && City.getID(new Point(x,y)) < 0)
                    {
                        numList[pointCnt] = pointCnt;
                        pointList[pointCnt] = new Point(x, y);

                        pointCnt++;
                    }
                }
            }

            // A tribe is skipped when fewer than two free squares remain, so this loop never takes
            // the last free square.
            if (2 <= pointCnt)
            {
                int num = App.rand.Next(pointCnt);

                data[id] = new City();
                data[id].createRand(NameData.getRandName(), pointList[num], tribe);

                id++;
            }
        }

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
    /// Returns the first free slot, or -1 when all len slots are used.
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
    /// Linear search by map position. It returns -1 when no city stands at the point.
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



public class Arrow
{
    /// <summary>
    /// Length of the shaft drawn in the ready state, in world units along -Z.
    /// </summary>
    public const float arrowLength = 0.75f;

    private Device device;

    public Vector3 startPosition;
    public Vector3 endPosition;
    private Vector3 lastPosition;

    public float startToEnd;

    private float frame;
    private float frameMax;

    public bool hit;

    public enum statusType
    {
        none = -1,

        ready,
        start,
        end,

        len
    }

    public statusType status = statusType.none;

    private static Color color = Color.FromArgb(64, 32, 0);

    private VertexBuffer vertexBuffer;

    public Arrow(Device _device)
    {
        device = _device;
        vertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionColored), 2, device, Usage.None, CustomVertex.PositionColored.Format, Pool.Default);
    }

    /// <summary>
    /// Advances the flight only while status is start. The frame counter is in sixtieths of a
    /// second, so flight time does not depend on the frame rate.
    /// </summary>
    public void update(float _fps)
    {
        switch (status)
        {
            case statusType.start:
                // At 30 fps each call adds 2, and at 60 fps each call adds 1.
                frame += (60f / _fps);

                if (frameMax <= frame)
                {
                    status = statusType.end;
                }
                break;
        }
    }

    /// <summary>
    /// Draws one line segment. Nothing is drawn before firing or after the flight ends.
    /// </summary>
    public void render()
    {
        switch (status)
        {
            case statusType.none:
            case statusType.end:
                return;
        }

        // Fog is switched off so the arrow keeps its colour; the previous fog setting is put back
        // after drawing.
        bool fog = device.RenderState.FogEnable;
        Material mat = new Material();

        mat.Ambient = Color.White;

        device.Material = mat;

        device.RenderState.ZBufferEnable = true;
        device.RenderState.Lighting = false;
        device.RenderState.FogEnable = false;

        device.RenderState.AlphaBlendEnable = true;
        device.RenderState.SourceBlend = Blend.SourceAlpha;
        device.RenderState.DestinationBlend = Blend.InvSourceAlpha;

        VertexBuffer buf = vertexBuffer;
        // Locks the whole two-vertex buffer; it must be unlocked before SetStreamSource and the
        // draw call.
        CustomVertex.PositionColored[] bufData = (CustomVertex.PositionColored[])buf.Lock(0, 0);

        switch (status)
        {
            case statusType.ready:
                // In ready state the vertices are in model space, so the segment follows whatever
                // world transform is already set on the device.
                bufData[0].Position = new Vector3(0, 0, -arrowLength);
                bufData[1].Position = new Vector3(0, 0, 0);
                bufData[0].Color = bufData[1].Color = color.ToArgb();
                break;

            case statusType.start:
                // In flight the positions are computed in world coordinates, so the world
                // transform is reset.
                device.Transform.World = Matrix.Identity;

                Vector3 pos = Vector3.Lerp(startPosition, endPosition, frame / frameMax);

                // Adds an arc that peaks at mid-flight, where sin(pi/2)=1, at 5% of the horizontal
                // distance. A 40-unit shot rises 2 units at its highest point.
                pos.Y += (float)Math.Sin(frame / frameMax * Math.PI) * startToEnd * 0.05f;

                bufData[0].Position = pos;

                // The tail is the head position from the previous render, so the line is a streak
                // covering the last frame's movement.
                bufData[1].Position = lastPosition;

                if (hit)
                {
                    bufData[0].Color = color.ToArgb();
                }
                else
                {
                    // A missed arrow fades from alpha 255 to 0 over the flight, and a hit arrow
                    // stays opaque.
                    bufData[0].Color = Color.FromArgb((int)(255 * (1f - (frame / frameMax))), color).ToArgb();
                }

                // The tail alpha is 0, so with alpha blending the streak fades along its length.
                bufData[1].Color = Color.FromArgb(0, color).ToArgb();

                lastPosition = bufData[0].Position;
                break;
        }

        buf.Unlock();

        device.SetStreamSource(0, buf, 0);
        device.VertexFormat = CustomVertex.PositionColored.Format;
        device.DrawPrimitives(PrimitiveType.LineList, 0, 1);

        device.RenderState.FogEnable = fog;
    }

    /// <summary>
    /// Starts a flight. The tail is set to the start point so that the first streak has zero
    /// length.
    /// </summary>
    public void fire(Vector3 _startPosition, Vector3 _endPosition)
    {
        status = statusType.start;
        startPosition = lastPosition = _startPosition;
        endPosition = _endPosition;

        frame = 0;

        // Horizontal distance only; height difference is ignored.
        startToEnd = (float)Math.Sqrt(Math.Pow(_startPosition.X - _endPosition.X, 2) + Math.Pow(_startPosition.Z - _endPosition.Z, 2));
        // This gives a speed of 25 units per second: a 50-unit shot takes 120 sixtieths, or 2
        // seconds.
        frameMax = (startToEnd / 25) * 60;
    }
}


public class TabPageInn : TabPage
{
    private ListView listView;
    private StatusBar statusBar;

    /// <summary>
    /// Row order in the list view equals this order; SelectedIndices are mapped back through this
    /// array.
    /// </summary>
    private Sleep.enumType[] list = new Sleep.enumType[] {
        Sleep.enumType.stable,
        Sleep.enumType.economy,
        Sleep.enumType.standard,
        Sleep.enumType.sweet,
        Sleep.enumType.royal
    };

    public TabPageInn()
    {
        Text = "宿屋";

        ListView temp = listView = new ListView();

        this.Controls.Add(temp);

        temp.View = View.Details;
        temp.GridLines = true;
        temp.MultiSelect = false;
        temp.FullRowSelect = true;
        temp.HideSelection = false;

        temp.Dock = DockStyle.Fill;

        temp.HeaderStyle = ColumnHeaderStyle.Nonclickable;

        temp.Columns.Add("部屋", 128, HorizontalAlignment.Left);
        temp.Columns.Add("料金", 96, HorizontalAlignment.Right);
        temp.Columns.Add("部屋", 36, HorizontalAlignment.Center);
        temp.Columns.Add("食事", 36, HorizontalAlignment.Center);

        temp.DoubleClick += new EventHandler(stay);
        temp.ContextMenu = new ContextMenu();
        temp.ContextMenu.Popup += new EventHandler(popup);

        temp.BeginUpdate();

        for (int cnt = 0; cnt < list.Length; cnt++)
        {
            int id = (int)list[cnt];
            Sleep.Data sleep = Sleep.data[id];

            temp.Items.Add(new ListViewItem(new string[] { 
                Sleep.data[id].name,
                Util.lToString(sleep.price)+ "G",
                Util.percentToRank(sleep.quality),
                Util.percentToRank(sleep.fat)
            }));
        }

        temp.EndUpdate();

        Controls.Add(statusBar = new StatusBar());

        statusBar.SizingGrip = false;

        update();

        statusBar.Text = "宿泊したい部屋をダブルクリックして下さい。その日に何も行動しないで泊まれば、より回復します。";
    }

    public void update()
    {
    }

    /// <summary>
    /// An empty string means the stay is allowed; any other value is the message shown to the
    /// player.
    /// </summary>
    private string checkStay()
    {
        if(listView.SelectedIndices.Count < 1)
        {
            return "宿泊する部屋を選択して下さい！";
        }

        // Compares the player's money with the price of the selected room.
        if(Character.data[Game.player].money < Sleep.data[list[listView.SelectedIndices[0]]].price)
        {
            return "所持金が足りません！";
        }

        return "";
    }

    private void stay(object sender, EventArgs e)
    {
        Character pc = Character.data[Game.player];

        Sleep.enumType id = Sleep.playerSleep = list[listView.SelectedIndices[0]];

        // Only the stable serves no meals. Without food the player must confirm, and any answer
        // other than Yes cancels.
        if(id == Sleep.enumType.stable && pc.getFoodNum() <= 0)
        {
            if (MessageBox.Show("馬小屋では食事が出ないので持参の食料が必要ですが\nあなたは食料を持っていません。\n食事抜きになりますが、このまま泊まりますか？", "宿泊", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return;
            }
        }

        Sleep.Data data = Sleep.data[id];      
        
        string check = checkStay();

        if(check != "")
        {
            MessageBox.Show(check, "宿泊", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        // Staying passes a day. The player's death has then ended the game or moved it to the
        // heir (Game.die), so this page, closed with it, is not refreshed.
        Game.advanceDay();

        if (!pc.checkLive())
        {
            return;
        }

        FormBase.update();

        statusBar.Text = data.name + " に泊まりました。";
    }

    /// <summary>
    /// Rebuilds the context menu each time it opens. The entry is disabled whenever checkStay would
    /// refuse.
    /// </summary>
    private void popup(object sender, EventArgs e)
    {
        Menu.MenuItemCollection list = listView.ContextMenu.MenuItems;

        list.Clear();

        list.Add("泊まる", new EventHandler(stay));

        if (checkStay() != "")
        {
            list[list.Count - 1].Enabled = false;
        }
    }
}

public class PanelData : Panel
{
    private ListView[] listView;

    public PanelData()
    {
        this.Location = new Point(0, 480);
        this.Size = new Size(512, 100);
        this.BorderStyle = BorderStyle.Fixed3D;

        listView = new ListView[2];

        for(int cnt = 0;cnt < listView.Length;cnt++)
        {
            ListView list = listView[cnt] = new ListView();

            Controls.Add(list);

            // Two 254-pixel lists sit side by side inside the 512-pixel panel.
            list.Location = new Point(254 * cnt, 0);
            list.Size = new Size(254, 100);
            list.BorderStyle = BorderStyle.Fixed3D;
            list.View = View.Details;
            list.GridLines = true;
            list.FullRowSelect = true;
            list.MultiSelect = false;
            list.HeaderStyle = ColumnHeaderStyle.Nonclickable;

            // Overrides the header style set above, so no header row is shown.
            list.HeaderStyle = ColumnHeaderStyle.None;

            list.Columns.Add("項目", 96, HorizontalAlignment.Right);
            // A width of -2 makes the value column fill the remaining width.
            list.Columns.Add("値", -2, HorizontalAlignment.Right);
        }
    }

    public void update()
    {
        // Returns early until character data exists and the form's data list view has been
        // created.
        if (Character.data == null || Character.data[Game.player] == null || FormBase.listViewData == null || !FormBase.listViewData.Created)
        {
            return;
        }

        {
            ListView list = listView[0];

            list.BeginUpdate();

            list.Items.Clear();
            
            list.Items.Add(new ListViewItem(new string[] { "年月日", Game.getCalendarText() }));

            // party
            {
                int personNum = 0;

                int food = 0;
                
                for (int cnt = 0; cnt < Character.data.len ; cnt++)
                {
                    Character mem = Character.data[cnt];

                    // Party members are those sharing the player's leader value.
                    if (mem != null && mem.leader == Character.data[Game.player].leader)
                    {
                        personNum++;
                        food += mem.getFoodNum();
                    }
                }

                // Shows the food total averaged per member, in days.
                food /= personNum;

                {
                    ListViewItem item = new ListViewItem(new string[] { "パーティー食料", food + "日分" });

                    // Red means no food left; orange-red means a week or less.
                    if (food <= 0)
                    {
                        item.ForeColor = Color.Red;
                    }
                    else if (food <= 7)
                    {
                        item.ForeColor = Color.OrangeRed;
                    }

                    list.Items.Add(item);
                }
            }

            // weight
            {
                float weight = Game.getPartyWeight(Character.data[Game.player]);
                float weightMax = Game.getPartyWeightMax(Character.data[Game.player]);

                ListViewItem item = new ListViewItem(new string[] { "荷物重量", (int)weight + " / " + (int)weightMax + "kg" });

                // Red flags a load over the party's maximum.
                if (weightMax < weight)
                {
                    item.ForeColor = Color.Red;
                }

                list.Items.Add(item);
            }

            list.EndUpdate();
        }

        {
            ListView list = listView[1];

            list.BeginUpdate();

            list.Items.Clear();

            list.Items.Add(new ListViewItem(new string[] { "資金", Util.lToString(Character.data[Game.player].money) + "G" }));

            int expenseSalary = 0;

            for (int cnt = 0; cnt < Character.data.len; cnt++)
            {
                Character mem = Character.data[cnt];

                // Salaries come from living members whose leader is the player's id, with the
                // player excluded.
                if (mem != null && mem.leader == Character.data[Game.player].id && mem.id != Character.data[Game.player].id && mem.checkLive())
                {
                    expenseSalary += mem.getSalary();
                }
            }

            int expenseHouse = 0;

            for (int cnt = 0; cnt < 4; cnt++)
            {
                // A negative grade means that home is not owned and adds no upkeep.
                if (0 <= Home.grade[cnt])
                {
                    expenseHouse += Home.houses[cnt][Home.grade[cnt]].upkeep;
                }
            }

            int expenseFamily = 0;

            for (int cnt = 0;cnt < Character.data.len;cnt++)
            {
                Character mem = Character.data[cnt];

                // Each living family member other than the player costs the town home's upkeep.
                // This is charged only when a town home is owned.
                if (mem != null && mem.checkLive() && mem != Character.data[Game.player] && mem.checkFamily() && 0 <= Home.grade[(int)Home.enumHouse.main])
                {
                    expenseFamily += Home.houses[(int)Home.enumHouse.main][Home.grade[(int)Home.enumHouse.main]].upkeep;
                }
            }

            int expenseAll = expenseSalary + expenseHouse + expenseFamily;

            list.Items.Add(new ListViewItem(new string[] { "給料合計", Util.lToString(expenseSalary) + "G" }));
            list.Items.Add(new ListViewItem(new string[] { "自宅維持費", Util.lToString(expenseHouse) + "G" }));
            list.Items.Add(new ListViewItem(new string[] { "家族扶養費", Util.lToString(expenseFamily) + "G" }));
            list.Items.Add(new ListViewItem(new string[] { "経費合計", Util.lToString(expenseAll) + "G" }));

            list.EndUpdate();
        }
    }
}
