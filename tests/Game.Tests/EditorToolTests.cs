/*
 * Runs the mesh, renderer, material and projection tools in edit mode and checks what each leaves
 * in the scene. Triangle and Child build small scenes of child mesh objects. Each tool is then
 * triggered the way the editor would trigger it: by AddComponent, by Engine.Validate, or by
 * writing a serialized field through PropertyBackingFieldAttribute.SetInInspector. The asserts
 * then read back meshes, materials, active flags and positions.
 */
using System.Linq;
using Candlelight;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

/// <summary>The editor's tools, run in edit mode as the editor runs them: Reset on adding, OnValidate and the inspector's setters.</summary>
public class EditorToolTests : EngineTest {
    /// <summary>
    /// Every test gets its own instance of this class, so edit mode is on before any tool component
    /// is added.
    /// </summary>
    public EditorToolTests() { Engine.EditMode = true; }

    /// <summary>
    /// Three vertices at height y make one flat triangle, so two copies give 6 vertices and the
    /// height tells the copies apart.
    /// </summary>
    static Mesh Triangle(float y) {
        return new Mesh { vertices = new[] { new Vector3(0, y, 0), new Vector3(1, y, 0), new Vector3(0, y, 1) }, triangles = new[] { 0, 1, 2 } };
    }

    /// <summary>
    /// SetParent with false keeps local values, so position is a local offset under parent, or a
    /// world position when parent is null. The MeshRenderer is added so materials can be set and
    /// read on the child.
    /// </summary>
    static MeshFilter Child(Transform parent, string name, Mesh mesh, Vector3 position) {
        var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
        go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        var filter = go.GetComponent<MeshFilter>();
        filter.sharedMesh = mesh;
        return filter;
    }

    [Fact]
    public void MeshMergerMergesChildMeshesIntoOneAndDeactivatesThem() {
        var root = new GameObject("root", typeof(MeshFilter), typeof(MeshRenderer));
        var a = Child(root.transform, "a", Triangle(0), Vector3.zero);
        // b's offset of 5 on x is what shows in the merged mesh: its vertex (1,0,0) must appear as
        // (6,0,0), so child offsets are baked into the result.
        var b = Child(root.transform, "b", Triangle(0), new Vector3(5, 0, 0));
        var materials = new[] { new Material((Shader)null) };
        // Only b has materials, yet the merged mesh has a single submesh and the root's renderer
        // ends up with exactly this array.
        b.GetComponent<MeshRenderer>().sharedMaterials = materials;

        root.AddComponent<MeshMerger>();

        var merged = root.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(6, merged.vertexCount);
        Assert.Equal(1, merged.subMeshCount);
        Assert.Contains(new Vector3(6, 0, 0), merged.vertices);
        Assert.False(a.gameObject.activeSelf);
        Assert.False(b.gameObject.activeSelf);
        Assert.Equal(materials, root.GetComponent<MeshRenderer>().sharedMaterials);
    }

    [Fact]
    public void MeshCombinerCombinesItsListOnlyWhenTheListChanges() {
        var root = new GameObject("root", typeof(MeshFilter), typeof(MeshRenderer));
        var combiner = root.AddComponent<MeshCombiner>();
        combiner.Meshes = new[] { Child(root.transform, "a", Triangle(0), Vector3.zero), Child(root.transform, "b", Triangle(2), Vector3.zero) };

        // The first validate builds the mesh from both children: 3 + 3 vertices, with b's vertices
        // at y = 2.
        Engine.Validate(combiner);
        var mesh = root.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(6, mesh.vertexCount);
        Assert.Contains(new Vector3(0, 2, 0), mesh.vertices);

        // With the list unchanged, a second validate must keep the very same mesh instance rather
        // than build a new one.
        Engine.Validate(combiner);
        Assert.Same(mesh, root.GetComponent<MeshFilter>().sharedMesh);
    }

    [Fact]
    public void MeshDividerSplitsSubMeshesIntoChildObjects() {
        // Two submeshes share vertices 1 and 2, so each split part must get its own reindexed copy
        // of the vertices it uses.
        var mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.up, Vector3.one }, uv = new Vector2[4], subMeshCount = 2 };
        mesh.SetTriangles(new[] { 0, 1, 2 }, 0);
        mesh.SetTriangles(new[] { 2, 1, 3 }, 1);
        var root = new GameObject("root");
        var filter = Child(root.transform, "part", mesh, Vector3.zero);

        root.AddComponent<MeshDivider>();

        Assert.Equal(2, filter.transform.childCount);
        // Submesh 1 used vertices 2, 1, 3. Its part holds them in that first-use order (up, right,
        // one) with triangle indices 0, 1, 2.
        var second = filter.transform.Find("part[1]").GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(new[] { Vector3.up, Vector3.right, Vector3.one }, second.vertices);
        Assert.Equal(new[] { 0, 1, 2 }, second.triangles);
        // The parent's renderer is switched off so the source mesh is not drawn over its split
        // children.
        Assert.False(filter.GetComponent<MeshRenderer>().enabled);
    }

    [Fact]
    public void MeshSorterSortsTrianglesByHeight() {
        // The first triangle lies at y = 5 and the second at y = 1, so sorting by height must move
        // the second to the front.
        var mesh = new Mesh {
            vertices = new[] { new Vector3(0, 5, 0), new Vector3(1, 5, 0), new Vector3(0, 5, 1), new Vector3(0, 1, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 1) },
            colors = new Color[6], triangles = new[] { 0, 1, 2, 3, 4, 5 }
        };
        var filter = Child(null, "mesh", mesh, Vector3.zero);
        var sorter = new GameObject("sorter").AddComponent<MeshSorter>();
        sorter.SortMethod = MeshSorter.Method.ByHeight;

        // Writing the _mesh field the way the inspector does is what runs the sort on the filter's
        // mesh.
        PropertyBackingFieldAttribute.SetInInspector(sorter, "_mesh", filter);

        Assert.Equal(new[] { 3, 4, 5, 0, 1, 2 }, mesh.GetTriangles(0));
    }

    [Fact]
    public void RemoveEmptyRenderersRemovesSpriteRenderersWithoutASprite() {
        var root = new GameObject("root");
        var empty = new GameObject("empty", typeof(SpriteRenderer));
        empty.transform.SetParent(root.transform);
        // The empty renderer is on an inactive object, so inactive children must be handled too.
        empty.SetActive(false);
        var full = new GameObject("full", typeof(SpriteRenderer));
        full.transform.SetParent(root.transform);
        full.GetComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);

        root.AddComponent<RemoveEmptyRenderers>();

        Assert.Null(empty.GetComponent<SpriteRenderer>());
        Assert.NotNull(full.GetComponent<SpriteRenderer>());
    }

    [Fact]
    public void MaterialChangerAndSetMaterialTextSetMaterialsAndFontsOnChildren() {
        var root = new GameObject("root");
        var hidden = Child(root.transform, "hidden", Triangle(0), Vector3.zero);
        // The child is inactive, yet it still gets the material.
        hidden.gameObject.SetActive(false);
        var material = new Material((Shader)null);
        var changer = root.AddComponent<MaterialChanger>();
        // Setting the field through the inspector applies the material. The property reads null
        // afterwards, so the field acts as a one-shot input.
        PropertyBackingFieldAttribute.SetInInspector(changer, "material", material);
        Assert.Same(material, hidden.GetComponent<MeshRenderer>().sharedMaterial);
        Assert.Null(changer.Material);

        var font = new Font("title");
        var titleMaterial = new Material((Shader)null);
        var title = new GameObject("title", typeof(Text)).GetComponent<Text>();
        title.transform.SetParent(root.transform);
        title.font = font;
        var other = new GameObject("other", typeof(Text)).GetComponent<Text>();
        other.transform.SetParent(root.transform);
        var setter = root.AddComponent<SetMaterialText>();
        // Text whose font has no entry in Materials gets DefaultMaterial, while a mapped font gets
        // its own material.
        setter.DefaultMaterial = material;
        setter.Materials.Add(new SetMaterialText.FontToMaterial { Font = font, Material = titleMaterial });
        // apply works as a button: it runs once and the test expects it to be false again
        // afterwards.
        PropertyBackingFieldAttribute.SetInInspector(setter, "apply", true);
        Assert.Same(titleMaterial, title.material);
        Assert.Same(material, other.material);
        Assert.False(setter.Apply);
    }

    [Fact]
    public void ProjectObjectsMovesChildrenOntoWhatTheirForwardRayHits() {
        var ground = new GameObject("ground", typeof(BoxCollider));
        // The box is centred on the origin and is 1 high, so its top face is at y = 0.5.
        ground.GetComponent<BoxCollider>().size = new Vector3(10, 1, 10);
        var projector = new GameObject("projector").AddComponent<ProjectObjects>();
        // Mask 1 is layer bit 0, the layer the ground's new object is on.
        projector.Mask = 1;
        var down = new GameObject("down");
        down.transform.SetParent(projector.transform);
        down.transform.position = new Vector3(1, 10, 1);
        // A pitch of 90 degrees turns the forward axis straight down, so the ray from y = 10 hits
        // the top at y = 0.5.
        down.transform.rotation = Quaternion.Euler(90, 0, 0);
        var up = new GameObject("up");
        up.transform.SetParent(projector.transform);
        up.transform.position = new Vector3(1, 10, 1);
        // A pitch of -90 degrees points forward up, so the ray hits nothing and the object must
        // stay where it is.
        up.transform.rotation = Quaternion.Euler(-90, 0, 0);

        PropertyBackingFieldAttribute.SetInInspector(projector, "doIt", true);

        Assert.True(down.transform.position == new Vector3(1, 0.5f, 1));
        Assert.True(up.transform.position == new Vector3(1, 10, 1));
    }
}
