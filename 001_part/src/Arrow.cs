/*
 * Animates one projectile and draws it as a two-point line in Direct3D. fire sets the path and
 * enters start, and update advances the frame counter until the flight length is reached, then
 * switches to end. render draws nothing in none or end, a fixed short line in ready, and the
 * moving segment in start.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

public class Arrow
{
    public const float arrowLength = 0.75f;

    private Device device;

    public Vector3 startPosition;
    public Vector3 endPosition;
    private Vector3 lastPosition;

    public float startToEnd;

    /// <summary>
    /// frame and frameMax count sixtieths of a second. update adds 60 / fps per call, which is 2 at
    /// 30 fps, so flight speed does not depend on frame rate.
    /// </summary>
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

    public void update(float _fps)
    {
        switch (status)
        {
            case statusType.start:
                frame += (60f / _fps);

                if (frameMax <= frame)
                {
                    status = statusType.end;
                }
                break;
        }
    }

    public void render()
    {
        switch (status)
        {
            case statusType.none:
            case statusType.end:
                return;
        }

        // Fog is saved here and restored after drawing; the Z-buffer, lighting and blend states
        // set below stay as set.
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
        CustomVertex.PositionColored[] bufData = (CustomVertex.PositionColored[])buf.Lock(0, 0);

        switch (status)
        {
            case statusType.ready:
                // ready draws a line of arrowLength along -Z from the origin in whatever world
                // transform is current, since this case does not reset it.
                bufData[0].Position = new Vector3(0, 0, -arrowLength);
                bufData[1].Position = new Vector3(0, 0, 0);
                bufData[0].Color = bufData[1].Color = color.ToArgb();
                break;

            case statusType.start:
                device.Transform.World = Matrix.Identity;

                Vector3 pos = Vector3.Lerp(startPosition, endPosition, frame / frameMax);

                // sin is 0 at both ends and 1 halfway, so a 50-unit shot peaks 50 * 0.05 = 2.5
                // units above the straight path.
                pos.Y += (float)Math.Sin(frame / frameMax * Math.PI) * startToEnd * 0.05f;

                bufData[0].Position = pos;

                // The tail is the head position from the previous render, with alpha 0, so the
                // line is a fading trail of the movement since the last frame.
                bufData[1].Position = lastPosition;

                if (hit)
                {
                    bufData[0].Color = color.ToArgb();
                }
                else
                {
                    // A miss fades the head from alpha 255 to 0 over the flight; a hit keeps it
                    // opaque.
                    bufData[0].Color = Color.FromArgb((int)(255 * (1f - (frame / frameMax))), color).ToArgb();
                }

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

    public void fire(Vector3 _startPosition, Vector3 _endPosition)
    {
        status = statusType.start;
        startPosition = lastPosition = _startPosition;
        endPosition = _endPosition;

        frame = 0;

        startToEnd = (float)Math.Sqrt(Math.Pow(_startPosition.X - _endPosition.X, 2) + Math.Pow(_startPosition.Z - _endPosition.Z, 2));
        // Only X and Z enter the distance, and the flight lasts distance / 25 seconds: 50 units
        // gives frameMax 120, which is two seconds.
        frameMax = (startToEnd / 25) * 60;
    }
}
