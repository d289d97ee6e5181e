/*
 * Shows a status strip of two list views: the left lists the date, party food and carried weight,
 * the right lists funds and running costs. update rebuilds both lists from Character.data, Game
 * and Home on each call. It returns without change until the player character and
 * FormBase.listViewData exist. Costs are summed from member salaries, the upkeep of owned houses,
 * and one main-house upkeep per living family member.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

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

            // Each list is 254 pixels wide, so the second starts at x=254, beside the first inside
            // the 512-pixel panel.
            list.Location = new Point(254 * cnt, 0);
            list.Size = new Size(254, 100);
            list.BorderStyle = BorderStyle.Fixed3D;
            list.View = View.Details;
            list.GridLines = true;
            list.FullRowSelect = true;
            list.MultiSelect = false;
            list.HeaderStyle = ColumnHeaderStyle.Nonclickable;

            // This later assignment is the one in effect, so headers are hidden and rows show only
            // label and value.
            list.HeaderStyle = ColumnHeaderStyle.None;

            list.Columns.Add("項目", 96, HorizontalAlignment.Right);
            list.Columns.Add("値", -2, HorizontalAlignment.Right);
        }
    }

    public void update()
    {
        if (Character.data == null || Character.data[Game.player] == null || FormBase.listViewData == null || !FormBase.listViewData.Created)
        {
            return;
        }

        {
            ListView list = listView[0];

            // BeginUpdate and EndUpdate suspend redrawing while the list is cleared and refilled.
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

                // The player shares their own leader value, so personNum is at least 1. Integer
                // division gives the average days per member: 10 + 5 + 0 over 3 members shows 5.
                food /= personNum;

                {
                    ListViewItem item = new ListViewItem(new string[] { "パーティー食料", food + "日分" });

                    // Zero or fewer days shows in red, and one to seven days in orange-red.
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

                // Red marks a load above the party's limit; a load exactly at the limit stays
                // normal.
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

            // Four house slots are checked. A negative grade means no house in that slot;
            // otherwise the upkeep for that grade is added.
            for (int cnt = 0; cnt < 4; cnt++)
            {
                if (0 <= Home.grade[cnt])
                {
                    expenseHouse += Home.houses[cnt][Home.grade[cnt]].upkeep;
                }
            }

            int expenseFamily = 0;

            for (int cnt = 0;cnt < Character.data.len;cnt++)
            {
                Character mem = Character.data[cnt];

                // Each living family member other than the player adds the main house's upkeep
                // once, and only while a main house is owned: two such members with upkeep 100
                // give 200.
                if (mem != null && mem.checkLive() && mem != Character.data[Game.player] && mem.checkFamily() && 0 <= Home.grade[(int)Home.enumHouse.main])
                {
                    expenseFamily += Home.houses[(int)Home.enumHouse.main][Home.grade[(int)Home.enumHouse.main]].upkeep;
                }
            }

            // The total is the sum of the three cost lines shown below it.
            int expenseAll = expenseSalary + expenseHouse + expenseFamily;

            list.Items.Add(new ListViewItem(new string[] { "給料合計", Util.lToString(expenseSalary) + "G" }));
            list.Items.Add(new ListViewItem(new string[] { "自宅維持費", Util.lToString(expenseHouse) + "G" }));
            list.Items.Add(new ListViewItem(new string[] { "家族扶養費", Util.lToString(expenseFamily) + "G" }));
            list.Items.Add(new ListViewItem(new string[] { "経費合計", Util.lToString(expenseAll) + "G" }));

            list.EndUpdate();
        }
    }
}
