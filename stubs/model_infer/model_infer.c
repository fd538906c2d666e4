/*
 * Stand-in for the native PaddleX inference library model_infer.dll (built as
 * libmodel_infer.so, which Mono loads for DllImport("model_infer.dll")).
 * It exports the entry points the Paddle driver marshals (PaddleHelper.cs) and
 * answers from the pixels it is given; there is no network inside:
 *   - classification: mean grey level >= 128 gives class 0 "OK", darker gives class 1 "NG";
 *   - detection / instance segmentation: one box per 4-connected dark region (grey < 64);
 *   - semantic segmentation: label 1 for dark pixels, 0 elsewhere.
 * Images arrive as W*H*C bytes (C = 1 grey, 3 BGR, 4 BGRA), rows W*C bytes apart.
 * A model loads only when its .pdmodel file exists. Every call works on its own
 * buffers, so handles may be used from several threads.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define DARK 64
#define MIN_AREA 4
#define MAX_BOXES 100

typedef struct { char type[16]; } Model;

static void *init(const char *model_type, const char *model_file, const char *cfg_file, char *paddlex_model_type)
{
    FILE *f = fopen(model_file, "rb");
    if (!f) return NULL;
    fclose(f);
    Model *m = calloc(1, sizeof(Model));
    strncpy(m->type, model_type, sizeof(m->type) - 1);
    if (strcmp(model_type, "paddlex") == 0 && paddlex_model_type) {
        /* a PaddleX model names its kind in the .yml ("model_type: det"), det when absent */
        char line[256], kind[10] = "det";
        FILE *c = fopen(cfg_file, "r");
        while (c && fgets(line, sizeof line, c))
            if (sscanf(line, " model_type: %9s", kind) == 1) break;
        if (c) fclose(c);
        strcpy(paddlex_model_type, kind);
    }
    return m;
}

void *InitModel(const char *model_type, const char *model_file, const char *params_file,
                const char *cfg_file, int use_gpu, int gpu_id, char *paddlex_model_type)
{
    return init(model_type, model_file, cfg_file, paddlex_model_type);
}

void *InitModel_TRT(const char *model_type, const char *model_file, const char *params_file,
                    const char *cfg_file, int use_gpu, int gpu_id, char *paddlex_model_type,
                    const int *min_shape, const int *max_shape, const int *optim_shape,
                    int precision, int min_subgraph_size)
{
    return init(model_type, model_file, cfg_file, paddlex_model_type);
}

void DestructModel(void *m) { free(m); }

static int grey(const unsigned char *img, int i, int C)
{
    const unsigned char *p = img + (size_t)i * C;
    return C >= 3 ? (p[0] + p[1] + p[2]) / 3 : p[0];
}

/* Labels the dark regions (1..n in label[]), writes class 0, score, x, y, w, h per box. */
static int dark_regions(const unsigned char *img, int W, int H, int C, float *out, int *label)
{
    int n = 0, *queue = malloc(sizeof(int) * W * H);
    memset(label, 0, sizeof(int) * W * H);
    for (int s = 0; s < W * H && n < MAX_BOXES; s++) {
        if (label[s] || grey(img, s, C) >= DARK) continue;
        int head = 0, tail = 0, sum = 0, x0 = W, y0 = H, x1 = -1, y1 = -1;
        queue[tail++] = s;
        label[s] = n + 1;
        while (head < tail) {
            int i = queue[head++], x = i % W, y = i / W;
            int nb[4] = { x > 0 ? i - 1 : -1, x < W - 1 ? i + 1 : -1, y > 0 ? i - W : -1, y < H - 1 ? i + W : -1 };
            sum += grey(img, i, C);
            x0 = x < x0 ? x : x0;
            x1 = x > x1 ? x : x1;
            y0 = y < y0 ? y : y0;
            y1 = y > y1 ? y : y1;
            for (int k = 0; k < 4; k++)
                if (nb[k] >= 0 && !label[nb[k]] && grey(img, nb[k], C) < DARK) { label[nb[k]] = n + 1; queue[tail++] = nb[k]; }
        }
        if (tail < MIN_AREA) {
            for (int k = 0; k < tail; k++) label[queue[k]] = -1;
            continue;
        }
        float *b = out + n * 6;
        b[0] = 0; b[1] = 1.0f - (float)sum / tail / (2 * DARK);
        b[2] = x0; b[3] = y0; b[4] = x1 - x0 + 1; b[5] = y1 - y0 + 1;
        n++;
    }
    free(queue);
    return n;
}

static void names(char *labels, int n)
{
    labels[0] = 0;
    for (int i = 0; i < n; i++) strcat(labels, i ? " dark" : "dark");
}

int Det_ModelPredict(void *m, const unsigned char *img, int W, int H, int C,
                     float *output, int *boxesNum, char *labels)
{
    if (!m || !img || W <= 0 || H <= 0) return 0;
    int *label = malloc(sizeof(int) * W * H);
    *boxesNum = dark_regions(img, W, H, C, output, label);
    free(label);
    names(labels, *boxesNum);
    return 1;
}

int Mask_ModelPredict(void *m, const unsigned char *img, int W, int H, int C,
                      float *output, unsigned char *mask, int *boxesNum, char *labels)
{
    if (!m || !img || W <= 0 || H <= 0) return 0;
    int *label = malloc(sizeof(int) * W * H);
    *boxesNum = dark_regions(img, W, H, C, output, label);
    for (int i = 0; i < W * H; i++) mask[i] = label[i] > 0 ? (unsigned char)label[i] : 0;
    free(label);
    names(labels, *boxesNum);
    return 1;
}

int Seg_ModelPredict(void *m, const unsigned char *img, int W, int H, int C, unsigned char *output)
{
    if (!m || !img || W <= 0 || H <= 0) return 0;
    for (int i = 0; i < W * H; i++) output[i] = grey(img, i, C) < DARK ? 1 : 0;
    return 1;
}

int Cls_ModelPredict(void *m, const unsigned char *img, int W, int H, int C,
                     float *score, char *category, int *category_id)
{
    if (!m || !img || W <= 0 || H <= 0) return 0;
    double sum = 0;
    for (int i = 0; i < W * H; i++) sum += grey(img, i, C);
    double mean = sum / ((double)W * H);
    *category_id = mean >= 128 ? 0 : 1;
    strcpy(category, mean >= 128 ? "OK" : "NG");
    *score = (float)(0.5 + (mean >= 128 ? mean - 128 : 128 - mean) / 256.0);
    return 1;
}
