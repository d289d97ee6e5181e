/*
 * Provides the inn page: a list of five room types with price and rank columns, where
 * double-clicking a row or choosing the context-menu item books that room. checkStay validates the
 * selection and funds, returning a message or an empty string when staying is allowed. stay and
 * the menu popup both rely on checkStay. A stay advances the game by one day and then refreshes
 * the main form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

public class TabPageInn : TabPage
{
    private ListView listView;
    private StatusBar statusBar;

    /// <summary>
    /// Row order in the list view equals this array's order, so a selected row index maps back to
    /// its room type through list.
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
        // The two short columns show the room's quality and meal values, converted to ranks by
        // Util.percentToRank.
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

    private string checkStay()
    {
        if(listView.SelectedIndices.Count < 1)
        {
            return "宿泊する部屋を選択して下さい！";
        }

        // Funds are enough when money is at least the price, so exactly equal money passes.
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

        // The stable serves no meals, so a player with no food is asked to confirm, and any answer
        // but Yes cancels.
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

    private void popup(object sender, EventArgs e)
    {
        Menu.MenuItemCollection list = listView.ContextMenu.MenuItems;

        // The menu is rebuilt on each opening, so its one item is enabled only while checkStay
        // passes for the current selection and funds.
        list.Clear();

        list.Add("泊まる", new EventHandler(stay));

        if (checkStay() != "")
        {
            list[list.Count - 1].Enabled = false;
        }
    }
}
