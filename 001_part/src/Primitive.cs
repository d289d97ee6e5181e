/*
 * Holds vertex buffers that are drawn as primitives and a fixed-size collection that orders them
 * by z before drawing. Each Primitive works out its primitive count from its vertex count and
 * type. Collection keeps up to len entries in add order; sort puts the largest z first, and render
 * draws in that order.
 */
using System;
using Microsoft.DirectX.Direct3D;

public class Primitive{
	private Type type;
	private int numVerts;
	private VertexFormats format;
	private PrimitiveType primitiveType;
	public VertexBuffer vertexBuffer;
	public float z;
	private int primitiveCount{
		get{
			// Count follows from the topology, e.g. 6 vertices give 2 triangles as a list and 4 as
			// a strip; an unknown type gives 0.
			switch(primitiveType){
			case PrimitiveType.PointList:
				return numVerts;
			case PrimitiveType.LineList:
				return numVerts/2;
			case PrimitiveType.LineStrip:
				return numVerts-1;
			case PrimitiveType.TriangleList:
				return numVerts/3;
			case PrimitiveType.TriangleStrip:
				return numVerts-2;
			case PrimitiveType.TriangleFan:
				return numVerts-2;
			default:
				return 0;
			}
		}
	}
	public Primitive(Type _type, int _numVerts, Device _device, VertexFormats _format, PrimitiveType _primitiveType){
		type=_type;
		numVerts=_numVerts;
		format=_format;
		primitiveType=_primitiveType;
		vertexBuffer=new VertexBuffer((Type)type, numVerts, _device , Usage.None , format    , Pool.Default);
	}
	public void render(Device _device){
		_device.VertexFormat=format;
		_device.SetStreamSource( 0, vertexBuffer, 0 );
		_device.DrawPrimitives(primitiveType, 0, primitiveCount);
	}
	public class Collection{
		Device device;
		public int len;
		Primitive[] data;
		int count;
		public Collection(Device _device, int _len){
			device=_device;
			len=_len;
			clear();
		}
		Primitive this[int _index]{
			get{return data[_index];}
			set{data[_index]=value;}
		}
		public void clear(){
			// Allocates a fresh array, so all earlier entries are dropped.
			data=new Primitive[len];
			count=0;
		}
		public void add(Primitive _prim){
			// Once len entries are held, further adds are ignored without notice.
			if(data.Length<=count){
				return;
			}
			data[count]=_prim;
			count++;
		}
		/// <summary>
		/// Repeats passes until none swaps, ordering by z from largest to smallest; with fewer than
		/// two entries it ends after one empty pass.
		/// </summary>
		public void sort(){
			while(true){
// BubbleSort
				bool swapped=false;
				for(int i=0;i<count-1;i++){
					if(data[i].z<data[i+1].z){
						Primitive temp=data[i];
						data[i]  =data[i+1];
						data[i+1]=temp;
						swapped=true;
					}
				}
				if(swapped==false){
					break;
				}
			}
		}
		public void render(){
			for(int i=0;i<count;i++){
				data[i].render(device);
			}
		}
	}
}
