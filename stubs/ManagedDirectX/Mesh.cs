// Stand-in for Managed DirectX 1.1's meshes, frame hierarchies and animation controllers
// (Microsoft.DirectX.Direct3D), which no registry serves. Meshes keep their counts and materials
// and draw nothing; LoadHierarchyFromFile builds the frames through the AllocateHierarchy handed
// in, as Direct3D's loader does. The files are read by XFileReader.
using System;
using System.Collections.Generic;

namespace Microsoft.DirectX.Direct3D {
	public class LoadUserData {
	}

	public class EffectInstance {
	}

	public class AnimationSet {
		public string Name;
	}

	public class BoneCombination {
		public int AttributeId;
		public int[] BoneId;
	}

	public class BaseMesh {
		public Device Device;
		public int NumberVertices, NumberFaces, NumberAttributes;
		/// <summary>Draws nothing; a subset the mesh doesn't have is refused.</summary>
		public void DrawSubset(int attributeId) {
			if (attributeId < 0 || NumberAttributes <= attributeId) { throw new ArgumentOutOfRangeException("attributeId"); }
		}
	}

	public class Mesh : BaseMesh {
		/// <summary>Reads every mesh of a .x file as one, with all their materials.</summary>
		public static Mesh FromFile(string filename, MeshFlags options, Device device, out ExtendedMaterial[] materials) {
			List<ExtendedMaterial> all = new List<ExtendedMaterial>();
			Mesh mesh = new Mesh();
			mesh.Device = device;
			foreach (XFileReader.Node node in XFileReader.Read(filename).FindAll("Mesh")) {
				ExtendedMaterial[] its = XFileReader.ReadMesh(node, device, out Mesh part);
				mesh.NumberVertices += part.NumberVertices;
				mesh.NumberFaces += part.NumberFaces;
				all.AddRange(its);
			}
			mesh.NumberAttributes = all.Count;
			materials = all.ToArray();
			return mesh;
		}

		public static AnimationRootFrame LoadHierarchyFromFile(string filename, MeshFlags options, Device device, AllocateHierarchy allocHierarchy, LoadUserData userDataLoader) {
			return XFileReader.ReadHierarchy(XFileReader.Read(filename), device, allocHierarchy);
		}
	}

	public struct MeshData {
		public Mesh Mesh;
	}

	public class Frame {
		public string Name;
		public Matrix TransformationMatrix;
		public MeshContainer MeshContainer;
		public Frame FrameFirstChild, FrameSibling;
	}

	public class MeshContainer {
		public string Name;
		public MeshData MeshData;
		public SkinInformation SkinInformation;
		public MeshContainer NextContainer;
		private ExtendedMaterial[] materials;
		private EffectInstance[] effectInstances;
		private GraphicsStream adjacency;
		public void SetMaterials(ExtendedMaterial[] materials) { this.materials = materials; }
		public void SetEffectInstances(EffectInstance[] effectInstances) { this.effectInstances = effectInstances; }
		public void SetAdjacency(GraphicsStream adjacency) { this.adjacency = adjacency; }
	}

	public abstract class AllocateHierarchy {
		public abstract Frame CreateFrame(string name);
		public abstract MeshContainer CreateMeshContainer(string name, MeshData meshData, ExtendedMaterial[] materials, EffectInstance[] effectInstances, GraphicsStream adjacency, SkinInformation skinInfo);
	}

	/// <summary>The bones of a skinned mesh, as its SkinWeights name them.</summary>
	public class SkinInformation {
		internal readonly List<string> boneNames = new List<string>();
		internal readonly List<Matrix> boneOffsets = new List<Matrix>();
		public int NumberBones { get { return boneNames.Count; } }
		public string GetBoneName(int bone) { return boneNames[bone]; }
		public Matrix GetBoneOffsetMatrix(int bone) { return boneOffsets[bone]; }

		/// <summary>One bone combination per material, each with every bone; the mesh stays as it is.</summary>
		public Mesh ConvertToBlendedMesh(Mesh mesh, MeshFlags options, GraphicsStream adjacencyIn, out int maxFaceInfluence, out BoneCombination[] boneCombinationTable) {
			maxFaceInfluence = Math.Min(4, NumberBones);
			boneCombinationTable = new BoneCombination[mesh.NumberAttributes];
			for (int i = 0; i < boneCombinationTable.Length; i++) {
				boneCombinationTable[i] = new BoneCombination();
				boneCombinationTable[i].AttributeId = i;
				boneCombinationTable[i].BoneId = new int[NumberBones];
				for (int j = 0; j < NumberBones; j++) { boneCombinationTable[i].BoneId[j] = j; }
			}
			return mesh;
		}
	}

	public class AnimationRootFrame {
		public Frame FrameHierarchy;
		public AnimationController AnimationController;
	}

	/// <summary>Keeps each track's set, speed, weight, position and whether it is on; AdvanceTime moves the positions.</summary>
	public class AnimationController {
		private class Track {
			public AnimationSet set;
			public float speed = 1, weight = 1;
			public double position;
			public bool enabled = true;
		}
		private readonly AnimationSet[] sets;
		private readonly Track[] tracks = { new Track(), new Track() };

		internal AnimationController(AnimationSet[] sets) {
			this.sets = sets;
			tracks[0].set = sets[0];
		}

		public int NumberAnimationSets { get { return sets.Length; } }
		public AnimationSet GetAnimationSet(int index) { return sets[index]; }
		public AnimationSet GetTrackAnimationSet(int track) {
			if (tracks[track].set == null) { throw new InvalidOperationException("No animation set is on track " + track + "."); }
			return tracks[track].set;
		}
		public void SetTrackAnimationSet(int track, AnimationSet animationSet) { tracks[track].set = animationSet; }
		public void SetTrackSpeed(int track, float speed) { tracks[track].speed = speed; }
		public void SetTrackWeight(int track, float weight) { tracks[track].weight = weight; }
		public void SetTrackPosition(int track, double position) { tracks[track].position = position; }
		public void SetTrackEnable(int track, bool enable) { tracks[track].enabled = enable; }
		public void AdvanceTime(double time) {
			foreach (Track t in tracks) {
				if (t.enabled) { t.position += time * t.speed; }
			}
		}
	}
}
