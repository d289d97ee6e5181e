/*
 * Loads an X-file frame hierarchy through Managed DirectX, draws it either as a skinned mesh or
 * frame by frame, and cross-fades animations between two controller tracks. The nested allocator
 * builds frames that carry bone data and mesh containers that hold materials, textures and, when
 * skinned, a blended mesh with bone combinations. load counts skinned containers first, then fills
 * a bone table from skin information, then copies table entries onto frames whose names match.
 * render and update both rely on load having run with device already set. setMotion switches the
 * active track, and update then ramps the track weights and advances the controller.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

public class XFile
{

    public class DerivedFrame : Microsoft.DirectX.Direct3D.Frame
    {
        /// <summary>
        /// A struct value, so a frame's copy is separate from the boneInfo table; CreateFrame gives
        /// it boneID -1 until a name match replaces it.
        /// </summary>
        public BoneInformation bi;
    }

    public class DerivedMeshContainer : Microsoft.DirectX.Direct3D.MeshContainer
    {

        public Microsoft.DirectX.Direct3D.Texture[] textures;
        public Microsoft.DirectX.Direct3D.Material[] materials;
        public BoneCombination[] boneCombinations;

        /// <summary>
        /// Subset i is drawn with material i and texture i, so attribute IDs are taken to follow
        /// material order. The texture is cleared after each textured subset so that a following
        /// untextured subset does not inherit it.
        /// </summary>
        public void render(Device _device)
        {
            for (int i = 0; i < this.materials.Length; i++)
            {
                _device.Material = this.materials[i];
                Microsoft.DirectX.Direct3D.Texture tex = this.textures[i];
                if (tex != null)
                    _device.SetTexture(0, this.textures[i]);                
                this.MeshData.Mesh.DrawSubset(i);
                if (tex != null)
                    _device.SetTexture(0, null);

            }
        }
    }

    public class DerivedAllocHierarchy : AllocateHierarchy
    {
        public override Frame CreateFrame(string _name)
        {
            DerivedFrame frame = new DerivedFrame();
            frame.Name = _name;
            frame.TransformationMatrix = Matrix.Identity;
            // A boneID of -1 marks a frame that is not a bone, and UpdateBoneMatrices skips such
            // frames. SetBoneInfoToFrame later overwrites this for frames whose name matches a
            // skin bone.
            frame.bi.boneID = -1;
            frame.bi.boneName = _name;
            frame.bi.boneOffsetMatrix = Matrix.Identity;
            frame.bi.combinedMatrix = Matrix.Identity;
            return frame;
        }

        public override MeshContainer CreateMeshContainer(string _name, MeshData _meshData, ExtendedMaterial[] _materials, EffectInstance[] _effectInstances, GraphicsStream _adjacency, SkinInformation _skinInfo)
        {
            DerivedMeshContainer meshContainer = new DerivedMeshContainer();
            meshContainer.Name = _name;
            meshContainer.SetMaterials(_materials);
            meshContainer.SetEffectInstances(_effectInstances);
            meshContainer.SetAdjacency(_adjacency);
            MeshData meshData = _meshData;
            int numAttributeGroups;
            // For skinned meshes the loaded mesh is replaced by a blended mesh, and
            // boneCombinations receives one entry per subset giving its bone IDs and attribute ID.
            // The attribute group count is discarded.
            if (_skinInfo != null)
            {
                meshContainer.SkinInformation = _skinInfo;
                meshData.Mesh = _skinInfo.ConvertToBlendedMesh(meshData.Mesh, MeshFlags.Managed, _adjacency, out numAttributeGroups, out meshContainer.boneCombinations);
            }
            meshContainer.MeshData = meshData;

            meshContainer.textures = new Texture[_materials.Length];
            meshContainer.materials = new Material[_materials.Length];
            for (int i = 0; i < _materials.Length; i++)
            {
                meshContainer.materials[i] = _materials[i].Material3D;
                // Ambient is copied from diffuse so that ambient light tints the surface with the
                // material's own colour.
                meshContainer.materials[i].Ambient = meshContainer.materials[i].Diffuse;
                // Entries stay null when no texture file is named, and both render paths tolerate
                // that.
                if (_materials[i].TextureFilename != null)
                    meshContainer.textures[i] = TextureLoader.FromFile(meshData.Mesh.Device, _materials[i].TextureFilename);
            }

            return meshContainer;
        }
    }

    public struct BoneInformation
    {
        public int boneID;
        public string boneName;
        public Matrix boneOffsetMatrix;
        public Matrix combinedMatrix;
    }

    public Device device;
    public AnimationRootFrame animationRootFrame;
    public MatrixStack matrixStack;

    public bool hasAnimation = true;
    public int numAnimSets;
    public AnimationSet[] animSets;
    public int track;
    public float speed = 1.0f;
    /// <summary>
    /// Divisor for the weight step in update. With changeSpeed 0.25 and speed 1 the step is
    /// 1/60/0.25 ≈ 0.0667, so a cross-fade completes in 15 updates.
    /// </summary>
    public float changeSpeed;
    public bool repeat;

    public class Track
    {
        public float time;
        public float startTime, endTime;
        public float weight;
    }
    /// <summary>
    /// Entries stay null until initTrack creates them, and update and setMotion index both of them.
    /// </summary>
    public Track[] tracks = new Track[2];
    /// <summary>
    /// Converts track time counters into controller positions, so a time of 96 becomes position
    /// 2.0. update advances the controller by timeRate·speed while adding speed to each counter,
    /// keeping the two in step.
    /// </summary>
    private float timeRate = 1.0f / 48.0f;

    /// <summary>
    /// Indexed [skinned mesh, bone ID]; every row is filled from the same container, so the rows
    /// hold identical names and offsets.
    /// </summary>
    public BoneInformation[,] boneInfo = null;
    public DerivedMeshContainer skinnedMeshContainer;
    public bool isSkinnedMesh;
    public int numBones;
    public int numMesh;
  

    public XFile()
    { }

    public XFile(Device _device, string _fileName)
    {
        this.device = _device;
        this.load(_fileName);
    }

    public void load(string _fileName)
    {
        this.matrixStack = new MatrixStack();
        DerivedAllocHierarchy hierarchy = new DerivedAllocHierarchy();
        // The loader calls the allocator for every frame and container, which is what makes the
        // later casts to DerivedFrame and DerivedMeshContainer valid.
        this.animationRootFrame = Mesh.LoadHierarchyFromFile(_fileName, MeshFlags.Managed, this.device, hierarchy, null);
        // Probing track 0: any exception from this call marks the model as unanimated.
        try
        {
            this.animationRootFrame.AnimationController.GetTrackAnimationSet(0);
            this.hasAnimation = true;
        }
        catch
        {
            this.hasAnimation = false;
        }

        this.numMesh = 0;
        // Must run before FindBoneNames, because numMesh sets the row count of boneInfo.
        FindNumMesh((DerivedFrame)this.animationRootFrame.FrameHierarchy);

        if (hasAnimation)
        {
            this.numAnimSets = animationRootFrame.AnimationController.NumberAnimationSets;

            // With only one animation set, animSets is left null.
            if (1 < this.numAnimSets)
            {
                this.animSets = new AnimationSet[this.numAnimSets];
                for (int i = 0; i < this.numAnimSets; i++)
                {
                    this.animSets[i] = this.animationRootFrame.AnimationController.GetAnimationSet(i);
                }
            }

            this.FindBoneNames((DerivedFrame)this.animationRootFrame.FrameHierarchy);
            if (this.isSkinnedMesh)
            {
                this.SetBoneInfoToFrame((DerivedFrame)this.animationRootFrame.FrameHierarchy);
            }
        }
        this.initTrack();
    }

    public void initTrack()
    {
        AnimationController aniController = this.animationRootFrame.AnimationController;
        if (aniController == null)
            return;
        for (int i = 0; i < this.tracks.Length; i++)
        {
            this.tracks[i] = new Track();
            aniController.SetTrackAnimationSet(i, aniController.GetAnimationSet(0));
            aniController.SetTrackSpeed(i, 1.0f);
        }
    }

    protected void FindNumMesh(DerivedFrame _fr)
    {
        // Only a frame whose first container is skinned has its container chain counted, and only
        // the skinned containers in that chain add to numMesh. skinnedMeshContainer ends up as the
        // last such frame in depth-first, child-before-sibling order.
        if (_fr.MeshContainer != null)
        {
            DerivedMeshContainer _mesh = (DerivedMeshContainer)_fr.MeshContainer;
            if (_mesh.SkinInformation != null)
            {
                this.skinnedMeshContainer = _mesh;
                this.isSkinnedMesh = true;
                while (_mesh != null)
                {
                    if (_mesh.SkinInformation != null)
                    {
                        this.numMesh++;
                    }
                    _mesh = (DerivedMeshContainer)_mesh.NextContainer;
                }
            }
        }

        if (_fr.FrameFirstChild != null) FindNumMesh((DerivedFrame)_fr.FrameFirstChild);
        if (_fr.FrameSibling != null) FindNumMesh((DerivedFrame)_fr.FrameSibling);

    }

    protected void FindBoneNames(DerivedFrame _fr)
    {


        if (_fr.MeshContainer != null)
        {
            DerivedMeshContainer _mesh = (DerivedMeshContainer)_fr.MeshContainer;

            if (_mesh.SkinInformation != null)
            {
                // A later skinned frame in the traversal overwrites numBones and refills the
                // table. The table itself is allocated only on the first visit.
                this.skinnedMeshContainer = _mesh;
                this.isSkinnedMesh = true;
                this.numBones = _mesh.SkinInformation.NumberBones;

                if (this.boneInfo == null)
                {
                    this.boneInfo = new BoneInformation[this.numMesh, this.numBones];
                }
                for (int i = 0; i < this.numMesh; i++)
                {
                    for (int j = 0; j < this.numBones; j++)
                    {
                        this.boneInfo[i, j].boneID = j;
                        this.boneInfo[i, j].boneName = _mesh.SkinInformation.GetBoneName(j);
                        this.boneInfo[i, j].boneOffsetMatrix = _mesh.SkinInformation.GetBoneOffsetMatrix(j);
                    }
                }


            }
        }

        if (_fr.FrameFirstChild != null) FindBoneNames((DerivedFrame)_fr.FrameFirstChild);
        if (_fr.FrameSibling != null) FindBoneNames((DerivedFrame)_fr.FrameSibling);
    }

    protected void SetBoneInfoToFrame(DerivedFrame _fr)
    {
        // Every matching row carries the same data, so which row is copied last makes no
        // difference. Frames with no matching name keep boneID -1.
        for (int i = 0; i < this.numMesh; i++)
        {
            for (int j = 0; j < this.numBones; j++)
            {
                if (this.boneInfo[i, j].boneName == _fr.Name)
                {
                    _fr.bi = this.boneInfo[i, j];
                }
            }
        }
        if (_fr.FrameFirstChild != null) SetBoneInfoToFrame((DerivedFrame)_fr.FrameFirstChild);
        if (_fr.FrameSibling != null) SetBoneInfoToFrame((DerivedFrame)_fr.FrameSibling);
    }

    public void render()
    {

        // Seeding the stack with the current world transform makes the bone matrices include the
        // object's placement.
        this.matrixStack.LoadMatrix(this.device.Transform.World);

        if (isSkinnedMesh == true)
        {
            this.UpdateBoneMatrices((DerivedFrame)this.animationRootFrame.FrameHierarchy);
            DerivedMeshContainer meshContainer = this.skinnedMeshContainer;

            for (int i = 0; i < this.numMesh; i++)
            {
                BoneCombination[] boneCombos = meshContainer.boneCombinations;
                int numCombos = boneCombos.Length;

                for (int iCombo = 0; iCombo < numCombos; iCombo++)
                {
                    int id = 0;
                    int j = 0;

                    // At most four matrices are set, and the loop stops at the first negative ID,
                    // which marks an unused slot. Because break skips j++, j ends as the count of
                    // valid IDs.
                    for (; id != -1 && j < 4 && j < meshContainer.boneCombinations[iCombo].BoneId.Length; j++)
                    {
                        id = boneCombos[iCombo].BoneId[j];
                        if (0 <= id)
                        {
                            this.device.Transform.SetWorldMatrixByIndex(j, this.boneInfo[i, id].combinedMatrix);
                        }
                        else
                            break;

                    }
                    // n matrices use n−1 explicit weights. For example, IDs {5, 7, -1} leave j =
                    // 2, giving blend value 1; a single bone gives 0, which disables blending.
                    this.device.RenderState.VertexBlend = (VertexBlend)(j - 1);

                    this.device.Material = meshContainer.materials[boneCombos[iCombo].AttributeId];
                    if (meshContainer.textures != null)
                    {
                        device.SetTexture(0, meshContainer.textures[boneCombos[iCombo].AttributeId]);

                    }
                    meshContainer.MeshData.Mesh.DrawSubset(iCombo);
                }
                // Moves along the chain that started at skinnedMeshContainer, once per counted
                // mesh.
                meshContainer = (DerivedMeshContainer)meshContainer.NextContainer;
            }
        }
        else
        {
            this.DrawHierarchies((DerivedFrame)this.animationRootFrame.FrameHierarchy);

        }
    }

    private void DrawHierarchies(Microsoft.DirectX.Direct3D.Frame _fr)
    {

        matrixStack.Push();
        // Pre-multiplies, so the frame's local transform is applied before its parent's
        // accumulated transform.
        matrixStack.MultiplyMatrixLocal(_fr.TransformationMatrix);


        if (_fr.MeshContainer != null)
        {
            this.device.Transform.World = matrixStack.Top;
            ((DerivedMeshContainer)_fr.MeshContainer).render(device);
        }

        if (_fr.FrameFirstChild != null) DrawHierarchies(_fr.FrameFirstChild);
        // Popped before visiting the sibling, so siblings start from the parent's matrix rather
        // than this frame's.
        matrixStack.Pop();
        if (_fr.FrameSibling != null) DrawHierarchies(_fr.FrameSibling);

    }

    protected void UpdateBoneMatrices(DerivedFrame _fr)
    {
        matrixStack.Push();
        matrixStack.MultiplyMatrixLocal(_fr.TransformationMatrix);
        if (_fr.bi.boneID != -1)
        {
            Matrix m = _fr.bi.boneOffsetMatrix;
            // offset × frame world: the vertex first moves from mesh space into the bone's space,
            // then to world space. The result is written to every row so that any mesh index reads
            // it.
            m.Multiply(matrixStack.Top);
            _fr.bi.combinedMatrix = m;
            for (int i = 0; i < this.numMesh; i++)
            {
                this.boneInfo[i, _fr.bi.boneID].combinedMatrix = m;
            }
        }
        if (_fr.FrameFirstChild != null) UpdateBoneMatrices((DerivedFrame)_fr.FrameFirstChild);
        matrixStack.Pop();
        if (_fr.FrameSibling != null) UpdateBoneMatrices((DerivedFrame)_fr.FrameSibling);
    }

    public void update()
    {
        AnimationController aniController = this.animationRootFrame.AnimationController;
        for (int i = 0; i < 2; i++)
        {

            tracks[i].time += this.speed;
            // At the end a repeating track jumps back to its start, while a non-repeating one
            // holds its last pose with speed 0. Either way the controller position is resynced
            // from the counter.
            if (tracks[i].endTime <= tracks[i].time)
            {
                if (repeat)
                {
                    tracks[i].time = tracks[i].startTime;
                }
                else
                {
                    tracks[i].time = tracks[i].endTime;
                    aniController.SetTrackSpeed(i, 0.0f);
                }
                aniController.SetTrackPosition(i, tracks[i].time * timeRate);
            }

            // The track that is fading out still advances its time until its weight reaches 0, at
            // which point it is disabled.
            float addWeight = 1.0f / 60f / this.changeSpeed * this.speed;
            if (i == track)
            {
                tracks[i].weight += addWeight;
                if (1.0f < tracks[i].weight) tracks[i].weight = 1.0f;
            }
            else
            {
                tracks[i].weight -= addWeight;
                if (tracks[i].weight <= 0.0f)
                {
                    aniController.SetTrackEnable(i, false);
                    tracks[i].weight = 0.0f;
                }
            }
            aniController.SetTrackWeight(i, tracks[i].weight);
        }
        aniController.AdvanceTime(this.timeRate * this.speed);
    }

    public void setMotion(float _startTime, float _endTime, bool _repeat, float _changeSpeed)
    {
        AnimationController aniController = this.animationRootFrame.AnimationController;

        this.changeSpeed = _changeSpeed;
        this.repeat = _repeat;

        // The new motion always goes on the idle track at weight 0, so update fades it in while
        // the previous track fades out. repeat is shared, so it also changes how the outgoing
        // track ends.
        track = (track == 0) ? 1 : 0;

        tracks[track].time = tracks[track].startTime = _startTime;
        tracks[track].endTime = _endTime;
        tracks[track].weight = 0;
        aniController.SetTrackEnable(track, true);
        aniController.SetTrackSpeed(track, 1.0f);
        aniController.SetTrackPosition(track, _startTime * timeRate);
    }


    public void setMotion(float _startTime, float _endTime)
    {
        // Non-repeating, with a 15-update cross-fade at speed 1.
        setMotion(_startTime, _endTime, false, 0.25f);
    }
}
